/*
 * Fills a card's info panel: the type icon for teammates, the name and subtitle, and the star
 * grade. The stars are hidden for currency grants.
 */
using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

public class CardInfoPanel : MonoBehaviour
{

	private CardName cardName;
	private CardSubtitle cardSubtitle;
    [SerializeField]
    private Image typeIcon;
	private StarContainer starContainer;

	void Awake () {
		// Passing true also finds children that are inactive at Awake.
		cardName = GetComponentInChildren<CardName>(true);
		cardSubtitle = GetComponentInChildren<CardSubtitle>(true);
		starContainer = GetComponentInChildren<StarContainer>(true);
	}

	public void SetCard(CardPanel card)
    {
        if(card == null)
            return;
        
        var teammate = card.Model() as Teammate;
        var currency = card.Model() as CurrencyGrant;
        
        if (teammate != null)
        {
            typeIcon.sprite = SpriteManager.instance.GetSprite(string.Format("icon-type-{0}", teammate.CombatantTypeId));
            typeIcon.gameObject.SetActive(true);
        }
        else
        {
            typeIcon.gameObject.SetActive(false);
        }
        
		cardName.SetCard(card);
		cardSubtitle.SetCard(card);
		// Stars are set for every card; only their visibility depends on the model being a
		// currency grant.
		starContainer.SetStarCount(card.CardGrade());
	    starContainer.gameObject.SetActive(currency == null);
	}
}
