/*
 * Shows the localized name and subtitle for a pack ID, hiding each part whose term has no
 * translation. Awake defaults each toggled object to its label's own GameObject when none is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class CardPackNameContainer : MonoBehaviour {
    public Text packNameLabel;
    public Text packSubtitleLabel;

    [SerializeField]
    private GameObject nameObject;

    [SerializeField]
    private GameObject subtitleObject;

    private void Awake() {
        // Lets a scene assign only the labels; the objects to toggle then default to the labels
        // themselves.
        if (nameObject == null && packNameLabel != null) {
            nameObject = packNameLabel.gameObject;
        }

        if (subtitleObject == null && packSubtitleLabel != null) {
            subtitleObject = packSubtitleLabel.gameObject;
        }
    }

    private void Start() {
    }

    public void SetPack(string packID) {
        string translation;

        // For example, packID "x" gives the term "Config/CardPacks/Name/x".
        string nameTerm = string.Format("Config/CardPacks/Name/{0}", packID);
        if (nameObject != null) {
            if (LocalizationManager.TryGetTermTranslation(nameTerm, out translation)) {
                nameObject.gameObject.SetActive(true);
                // The name is shown in upper case, while the subtitle keeps the translation's
                // case.
                packNameLabel.text = translation.ToUpper();
            } else {
                nameObject.gameObject.SetActive(false);
            }
        }

        string subtitleTerm = string.Format("Config/CardPacks/Subtitle/{0}", packID);
        if (subtitleObject != null) {
            // CardPackButton reads the subtitle label's active state right after this call to
            // choose its padding.
            if (LocalizationManager.TryGetTermTranslation(subtitleTerm, out translation)) {
                subtitleObject.gameObject.SetActive(true);
                packSubtitleLabel.text = translation;
            } else {
                subtitleObject.gameObject.SetActive(false);
            }
        }
    }
}
