/*
 * Shows the large type icon on the back of a teammate card; for any other card model the icon is
 * hidden.
 */
using I2.Loc;
using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

public class CardBack : MonoBehaviour
{
    [SerializeField]
    private Image cardTypeIcon;

    public RectTransform rectTransform;
    
    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    private void Start ()
    {
    }

    public void SetCard(CardPanel card)
    {
        // A null card leaves the icon exactly as it was.
        if (card == null)
            return;
       
        var teammate = card.Model() as Teammate;
        if (teammate != null)
        {
            // The sprite name is built from the type id; for example, id 2 gives
            // "icon-type-2-large".
            cardTypeIcon.sprite = SpriteManager.instance.GetSprite(string.Format("icon-type-{0}-large", teammate.CombatantTypeId));
            cardTypeIcon.gameObject.SetActive(true);
        }
        else
        {
            cardTypeIcon.gameObject.SetActive(false);
        }
    }
}
