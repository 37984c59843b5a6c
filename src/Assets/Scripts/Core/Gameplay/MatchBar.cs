/*
 * Shows progress through the current stage as a "match/matches-per-stage" label and a fill image.
 * It refreshes once in Start and again on each opponent change until the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;

[RequireComponent(typeof(Image))]
public class MatchBar : MonoBehaviour
{
    [SerializeField]
    private Text _text;
    private Image _image;

    private void Awake()
    {
        _image = GetComponent<Image>();
    }

    private void Start()
    {
        OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
        OnOpponentChanged(OpponentManager.instance.CurrentOpponent);
    }

	private void OnDestroy () {
        OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;
	}
    public void OnOpponentChanged(Opponent opponent)
    {
        _text.text = string.Format("{0}/{1}", OpponentManager.instance.Match, ConfigManager.instance.CurrentOpponentConfig.MatchesPerStage);
        // Both values are cast to float so the fill is a fraction. For example, match 3 of 5
        // matches per stage gives 0.6.
        _image.fillAmount = (float)OpponentManager.instance.Match / (float)ConfigManager.instance.CurrentOpponentConfig.MatchesPerStage;
    }
}
