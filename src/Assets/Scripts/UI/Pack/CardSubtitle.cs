using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a card's subtitle. Teammates get their colored combatant type name. Other cards get a
/// localized term, and each localization of it is forwarded to the card.
/// </summary>
public class CardSubtitle : MonoBehaviour
{

	private Text _label;
    private CardPanel _card;

	void Awake()
	{
		_label = GetComponent<Text>();
		_label.text = string.Empty;
        var loc = _label.GetComponent<I2.Loc.Localize>();
        // Registers OnCardLocalize by name as the callback run when this label localizes.
        loc.LocalizeCallBack.Target = this;
        loc.LocalizeCallBack.MethodName = "OnCardLocalize";
    }
    
	public void SetCard(CardPanel card)
    {
        _card = card;
        if (card == null)
        {
            _label.text = string.Empty;
            return;
        }

        var teammate = card.Model() as Teammate;
        bool isTeammate = teammate != null;
		if (isTeammate)
		{
            // Text is set directly here, so no term change occurs for teammate cards.
            _label.text = CombatantTypeLabel.ColoredCombatantNameString(teammate.GetCombatantType());
        }
        else
        {
            _label.GetComponent<I2.Loc.Localize>().SetTerm(_card.CardSubtitleTerm());
        }
    }

    public void OnCardLocalize()
    {
        // A null card means nothing is forwarded.
        if(_card != null)
            _card.OnLocalizeCardSubtitle();
    }
}
