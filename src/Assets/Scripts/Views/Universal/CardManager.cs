/*
 * Builds centred, non-interactive UI card panels for rewards, from either a currency string or a
 * Loot value. It also offers two comparison functions for ordering those cards. CardForCurrency
 * maps the string to a LootType by prefix or exact name and hands off to CardForLoot. CardForLoot
 * instantiates the matching prefab, fills it in and lays it out. The comparers read the teammate
 * state and CurrencyGrant that these panels carry.
 */
using System;
using UnityEngine;
using IdleEngine.Models;
using IdleEngine.Modules;

public class CardManager : Singleton<CardManager> {

    [SerializeField] private PerkPanel perkPanelPrefab;
    [SerializeField] private TeammatePanel wrestlerPanelPrefab;
    [SerializeField] private SoftCurrencyPanel softCurrencyPrefab;
    [SerializeField] private HardCurrencyPanel hardCurrencyPrefab;
    [SerializeField] private PerkPointPanel perkPointPrefab;
    [SerializeField] private AttirePanel attirePanelPrefab;
    [SerializeField] private CurrencyPanel otherCurrencyPrefab;

    /// <summary>
    /// Array position sets currency rank: lower index sorts first. A currency not listed gets
    /// IndexOf -1, which ranks ahead of every listed one.
    /// </summary>
    static readonly string[] CurrencyPriority = new string[] {"event_point", "perk_point", "coin", "gold"};

    /// <summary>
    /// The amount is cast to int, truncating toward zero, so 2.9 becomes 2. The "-" prefixes are
    /// stripped to leave the identifier.
    /// </summary>
    public CardPanel CardForCurrency(string currency, double amount) {
        if (currency.StartsWith("teammate_shard-")) {
            string res = currency.Substring("teammate_shard-".Length);
            return CardForLoot(new Loot(LootType.Shard, res, (int)amount));
        } else if (currency.StartsWith("teammate-")) {
            string res = currency.Substring("teammate-".Length);
            return CardForLoot(new Loot(LootType.Wrestler, res, (int)amount));
        } else if (currency.StartsWith("perk_point")) {
            return CardForLoot(new Loot(LootType.Perk, "perk_point", (int)amount));
        } else if (currency.StartsWith("attire-")) {
            string attireId = currency.Substring("attire-".Length);
            return CardForLoot(new Loot(LootType.Attire, attireId, (int)amount));
        } else if (currency == "gold") {
            return CardForLoot(new Loot(LootType.HardCurrency, "gold", (int)amount));
        } else if (currency == "coin") {
            return CardForLoot(new Loot(LootType.SoftCurrency, "coin", (int)amount));
        } else {
            // Any unmatched string, "event_point" included, becomes OtherCurrency with the full
            // string as its name.
            return CardForLoot(new Loot(LootType.OtherCurrency, currency, (int)amount));
        }
    }

    /// <summary>
    /// Returns null for an unknown teammate or an unhandled loot type. The optional override only
    /// replaces the teammate prefab, for wrestler and shard cards.
    /// </summary>
    public CardPanel CardForLoot(Loot loot, TeammatePanel wrestlerPrefabOverride = null) {
        CardPanel panel = null;
        TeammatePanel wrestlerPanelToUse = this.wrestlerPanelPrefab;
        if (wrestlerPrefabOverride != null) {
            wrestlerPanelToUse = wrestlerPrefabOverride;
        }

        switch (loot.type) {
        case LootType.Wrestler:
            TeammatePanel wrestlerPanel = Instantiate(wrestlerPanelToUse);
            string wrestlerId = loot.name;
            Teammate wrestler = TeammateManager.instance.TeammateForIdentifier(wrestlerId);
            // The panel was already instantiated, so it is destroyed here. Panel stays null, which
            // skips the layout step and returns null.
            if (wrestler == null) {
                Debug.Log("COULDNT FIND TEAMMATE");
                Destroy(wrestlerPanel.gameObject);
                break;
            }
            // A wrestler card shows the teammate at its MinimumGrade with no fragments. That
            // nonzero grade is what CompareCards uses to tell it apart from shard cards.
            wrestlerPanel.SetTeammate(wrestler, new AlliedCombatantPanel.AlliedCombatantState(wrestler.MinimumGrade, 0, 0, 0.0, -1));
            wrestlerPanel.location = AlliedCombatantPanel.Location.PackagePreview;
            wrestlerPanel.gameObject.SetActive(true);
            panel = wrestlerPanel;
            break;
        case LootType.Shard:
            TeammatePanel shardPanel = Instantiate(wrestlerPanelToUse);
            Teammate shardWrestler = TeammateManager.instance.TeammateForIdentifier(loot.name);
            // A shard card has Grade 0 and carries the loot quantity as Fragments.
            shardPanel.SetTeammate(shardWrestler, new AlliedCombatantPanel.AlliedCombatantState(0, 0, loot.quantity, 0.0, -1));
            shardPanel.location = AlliedCombatantPanel.Location.PackagePreview;
            shardPanel.gameObject.SetActive(true);
            panel = shardPanel;
            break;
        case LootType.Perk:
            PerkPointPanel perkPointPanel = Instantiate(this.perkPointPrefab);
            // The displayed amount is the loot quantity passed through Boost with a third argument
            // of 0, then read back via EffectiveAmount.
            Boost perkBoost = new Boost((double)loot.quantity, "perk_point", 0);
            perkPointPanel.SetAmount(perkBoost.EffectiveAmount());
            panel = perkPointPanel;
            break;
        case LootType.HardCurrency:
            HardCurrencyPanel hardCurrencyPanel = Instantiate(this.hardCurrencyPrefab);
            Boost hardBoost = new Boost((double)loot.quantity, "gold", 0);
            hardCurrencyPanel.SetAmount(hardBoost.EffectiveAmount());
            panel = hardCurrencyPanel;
            break;
        case LootType.SoftCurrency:
            SoftCurrencyPanel softCurrencyPanel = Instantiate(this.softCurrencyPrefab);
            Boost softBoost = new Boost((double)loot.quantity, "coin", 0);
            softCurrencyPanel.SetAmount(softBoost.EffectiveAmount());
            panel = softCurrencyPanel;
            break;
        case LootType.OtherCurrency:
            CurrencyPanel currencyPanel = Instantiate(this.otherCurrencyPrefab);
            Boost boost = new Boost((double)loot.quantity, loot.name, 0);
            // Setting a CurrencyGrant gives the comparers a currency and amount to rank this card
            // by.
            currencyPanel.CurrencyGrant = new CurrencyGrant(loot.name, boost.EffectiveAmount());

            // Only "event_point" gets its own card art; other currencies keep the prefab's sprite.
            if (loot.name.Equals("event_point")) {
                currencyPanel.cardImage.sprite = BackendManager.instance.LoadAsset<Sprite>("Sprites/Cards/card_art-event_token");
                currencyPanel.cardImage.preserveAspect = true;
            }
            panel = currencyPanel;
            break;
        case LootType.Attire:
            AttirePanel attirePanel = Instantiate(attirePanelPrefab);
            Attire attire = AttireManager.instance.GetAttireByIdentifier(loot.name);
            attirePanel.SetAttireForPresentation(attire);
            panel = attirePanel as AttirePanel;
            break;
        // Unhandled loot types leave panel null, so null is returned.
        default:
            
        break;

        }   
        // Anchors at the parent's centre with zero offset, so the card is centred wherever it is
        // parented.
        if (panel != null) {
            // Set anchor and position.
            var rectTransform = panel.transform as RectTransform;
            rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransform.anchoredPosition = Vector2.zero;

            CanvasGroup canvasGroup = panel.GetComponent<CanvasGroup>();
            if (canvasGroup == null) {
                canvasGroup = panel.gameObject.AddComponent<CanvasGroup>();
            }
            // Both flags are cleared so the card takes no input and lets raycasts pass through to
            // UI behind it, whether or not the prefab already had a CanvasGroup.
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
        return panel;
    }

    /// <summary>
    /// These follow the Comparison sign convention: -1 puts a before b, 1 puts b before a.
    /// </summary>
    const int PickA = -1;
    const int PickB =  1;
    /// <summary>
    /// Sort order is currency cards first, then teammate cards, then everything else, which
    /// compares as equal. Currencies sort by CurrencyPriority, then by amount ascending.
    /// </summary>
    public int CompareCards(CardPanel a, CardPanel b) {
        TeammatePanel wrestlerPanelA = (a as TeammatePanel);
        TeammatePanel wrestlerPanelB = (b as TeammatePanel);

        CurrencyGrant currencyA = a.Model() as CurrencyGrant;
        CurrencyGrant currencyB = b.Model() as CurrencyGrant;

        if (currencyA != null && currencyB != null) {
            int priorityA = System.Array.IndexOf(CurrencyPriority, currencyA.Currency);
            int priorityB = System.Array.IndexOf(CurrencyPriority, currencyB.Currency);

            int comparison = priorityA.CompareTo(priorityB);
            if (comparison == 0) {
                comparison = currencyA.Amount.CompareTo(currencyB.Amount);
            }
            return comparison;
        } else if (currencyA != null) {
            return PickA;
        } else if (currencyB != null) {
            return PickB;
        }

        // With no state on either side, cards order by MinimumGrade ascending.
        if (wrestlerPanelA != null && wrestlerPanelB != null) {
            Teammate wrestlerA = wrestlerPanelA.teammate as Teammate;
            Teammate wrestlerB = wrestlerPanelB.teammate as Teammate;

            int minimumGradeComparison = wrestlerA.MinimumGrade.CompareTo(wrestlerB.MinimumGrade);
            if (wrestlerPanelA.teammateState == null || wrestlerPanelB.teammateState == null) {
                return minimumGradeComparison;
            }

            // A Grade 0 (shard) card sorts before a graded one. Two graded cards sort by grade
            // ascending.
            if (wrestlerPanelA.teammateState.Grade > 0 && wrestlerPanelB.teammateState.Grade == 0) {
                return PickB;
            } else if (wrestlerPanelB.teammateState.Grade > 0 && wrestlerPanelA.teammateState.Grade == 0) {
                return PickA;
            } else if (wrestlerPanelA.teammateState.Grade > 0 && wrestlerPanelB.teammateState.Grade > 0) {
                return wrestlerPanelA.teammateState.Grade.CompareTo(wrestlerPanelB.teammateState.Grade);
            }

            // The difference is only tested for nonzero; the result comes from CompareTo. Both at
            // Grade 0 order by fragments ascending, then MinimumGrade ascending.
            int fragmentComparison = wrestlerPanelA.teammateState.Fragments - wrestlerPanelB.teammateState.Fragments;

            if (fragmentComparison != 0) {
                return wrestlerPanelA.teammateState.Fragments.CompareTo(wrestlerPanelB.teammateState.Fragments);
            } else {
                return wrestlerA.MinimumGrade.CompareTo(wrestlerB.MinimumGrade);
            }
            
        } else if (wrestlerPanelB != null) {
            return PickB;
        } else if (wrestlerPanelA != null) {
            return PickA;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Here teammate cards come first, then currency cards by priority with amount descending. A
    /// currency card against any other non-teammate card compares as equal.
    /// </summary>
    public int ReverseCompareCards(CardPanel a, CardPanel b) {
        TeammatePanel wrestlerPanelA = (a as TeammatePanel);
        TeammatePanel wrestlerPanelB = (b as TeammatePanel);

        CurrencyGrant currencyA = a.Model() as CurrencyGrant;
        CurrencyGrant currencyB = b.Model() as CurrencyGrant;

        if (wrestlerPanelA != null && wrestlerPanelB != null) {
            Teammate wrestlerA = wrestlerPanelA.teammate as Teammate;
            Teammate wrestlerB = wrestlerPanelB.teammate as Teammate;

            // Higher MinimumGrade sorts first.
            if (wrestlerB.MinimumGrade != wrestlerA.MinimumGrade) {
                return wrestlerB.MinimumGrade.CompareTo(wrestlerA.MinimumGrade);
            }

            // With equal grade, a card with zero fragments sorts ahead of one that has some;
            // otherwise more fragments sort first. For example, 0 beats 5, and 5 beats 2.
            if (wrestlerPanelA.teammateState.Fragments == wrestlerPanelB.teammateState.Fragments) {
                return 0;
            } else if (wrestlerPanelB.teammateState.Fragments == 0) {
                return PickB;
            } else if (wrestlerPanelA.teammateState.Fragments == 0) {
                return PickA;
            }

            return wrestlerPanelB.teammateState.Fragments.CompareTo(wrestlerPanelA.teammateState.Fragments);
            
        } else if (wrestlerPanelB != null) {
            return PickB;
        } else if (wrestlerPanelA != null) {
            return PickA;
        } else if (currencyA != null && currencyB != null) {
            int priorityA = System.Array.IndexOf(CurrencyPriority, currencyA.Currency);
            int priorityB = System.Array.IndexOf(CurrencyPriority, currencyB.Currency);

            int comparison = priorityA.CompareTo(priorityB);
            if (comparison == 0) {
                comparison = currencyB.Amount.CompareTo(currencyA.Amount);
            }
            return comparison;
        } else {
            return 0;
        }
    }

}
