using System.Collections.Generic;
using UnityEngine;

public class PurchasePackPossibleCardsPanel : MonoBehaviour
{
    [SerializeField] Transform cardContainer;

    public List<CardPanel> SetPossibleCards(List<Loot> possibleLoot)
    {
        Transform container = cardContainer != null ? cardContainer : transform;
        container.DestroyAllChildren();

        List<CardPanel> cards = new List<CardPanel>();
        for (int i = 0; i < possibleLoot.Count; i++)
        {
            CardPanel card = CardManager.instance.CardForLoot(possibleLoot[i]);
            if (card == null)
            {
                continue;
            }
            card.transform.SetParent(container, false);
            cards.Add(card);
        }
        return cards;
    }
}
