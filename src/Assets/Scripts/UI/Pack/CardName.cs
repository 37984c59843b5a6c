/*
 * Shows a card's name through its localization term, or an empty label when there is no card.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardName : MonoBehaviour
{

	private Text _label;
    private CardPanel _card;

	void Awake() {
		_label = GetComponent<Text>();
		_label.text = string.Empty;
    }
    
	public void SetCard(CardPanel card) {
        _card = card;
		if(card == null) {
            _label.text = string.Empty;
        }
        else
        {
            // Sets the term rather than the text, so the name follows the active language.
            _label.GetComponent<I2.Loc.Localize>().SetTerm(_card.CardNameTerm());
        }
    }
}
