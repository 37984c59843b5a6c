/*
 * Fills a teammate detail dialog and lets the player swipe between teammates in one combined
 * order. That order is the battle team with nulls dropped, followed by the first card collection
 * of the teammates tab, and it loops from either end to the other; a teammate found only in
 * another collection moves within that collection. Show points every teammate panel, the title and
 * the perk list at the chosen teammate, and positions a slider to mark where it sits in that
 * order. While enabled, the dialog keeps the perk point count and level-cap text current. On
 * disable it clears any epic upgrade effects and raises OnSuperstarDetailClose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;


public class SuperstarDetailDialog : MonoBehaviour
{

    [SerializeField] TeammatePanel[] _teammatePanels;

    [SerializeField] SwipeableScrollRect _scrollRect;

    [SerializeField] SuperstarDetailSlider _slider;

    [SerializeField] PerkCollection _perkCollection;

    [SerializeField] Text levelCapText;
    [SerializeField] Text perkPointText;

    EpicElement _epicText;
    EpicElement _epicStars;

    public Action OnSuperstarDetailClose;

    Teammate _teammate;

    public Teammate Teammate
    {
        get { return _teammate; }
    }

    public void Show(Teammate teammate)
    {
        // Scrolls back to the top and stops any drag in progress, so a newly shown teammate starts
        // at the top of its details.
        _scrollRect.verticalNormalizedPosition = 1f;
        _scrollRect.StopDragging();

        _teammate = teammate;

        for (int i = 0; i < _teammatePanels.Length; i++)
        {
            _teammatePanels[i].SetTeammate(teammate);
        }

        GetComponentInParent<GenericDialog>().SetTitle(teammate.GetNameTerm());
        _perkCollection.SetPerkCategory(Perk.PerkCategory.Teammate, teammate.Identifier);
        UpdatePerkLevelCap();

        List<Teammate> battleTeam = CombatManager.instance.GetTeammates();
        // Nulls are dropped so indices count only present teammates, matching the order that Swipe
        // uses.
        battleTeam.RemoveAll((t) => t == null);

        CardCollectionContainer[] allTeammates = TeammatesTab.instance.cardCollectionContainers;
        CardCollectionContainer allTeammatesCollection = allTeammates[0];

        if (battleTeam.Contains(_teammate))
        {
            int battleIndex = battleTeam.IndexOf(_teammate);
            // The slider spans the battle team plus the first collection, so a battle member at
            // index 1 of 3, with 10 collected teammates, gets segment 1 of 13.
            _slider.Setup(battleIndex, battleTeam.Count + allTeammatesCollection.TeammateCount());
        }
        else
        {
            for (int i = 0; i < allTeammates.Length; i++)
            {
                int collectionIndex = allTeammates[i].IndexOfTeammate(_teammate);

                if (collectionIndex != -1)
                {
                    // The first collection follows the battle team in the combined order, so its
                    // index is offset by the team size; other collections get a slider of their
                    // own length.
                    if (allTeammates[i] == allTeammatesCollection)
                    {
                        _slider.Setup(collectionIndex + battleTeam.Count, allTeammates[i].TeammateCount() + battleTeam.Count);
                    }
                    else
                    {
                        _slider.Setup(collectionIndex, allTeammates[i].TeammateCount());
                    }

                    break;
                }
            }
        }
    }

    void UpdatePerkLevelCap()
    {
        int cap = ConfigManager.instance.PerkLevelCapByGrade[_teammate.Grade];

        // A cap of 0 or 9999 is shown as no level cap; any other value is put into the capped text
        // in white.
        if (cap == 0 || cap == 9999)
            levelCapText.GetComponent<Localize>().SetTerm("Panels/Wrestler/Tabs/Perks/NoLevelCap");
        else
        {
            levelCapText.GetComponent<Localize>().SetTerm("Panels/Wrestler/Tabs/Perks/LevelCap");

            LocalizationParamsManager lpm = levelCapText.GetComponent<LocalizationParamsManager>();
            lpm.SetParameterValue("CAP", string.Format("<color=white>{0}</color>", StringFormatter.FormatValueString(cap)), true);
        }
    }

    private void OnInvChanged(string currency, double amount)
    {
        // The amount argument is ignored and the total is read from inventory, which lets OnEnable
        // call this with 0 just to draw the current count.
        if(currency == "perk_point")
        {
            perkPointText.text = StringFormatter.FormatValueString(InventoryManager.instance.InventoryOfItem("perk_point", true));
        }
    }

    public void OnTeammateUpgraded(IAlliedCombatant tmt)
    {
        if(tmt == this._teammate)
        {
            UpdatePerkLevelCap();
        }
    }

    void Start()
    {
        _scrollRect.onHorizontalSwipe += Swipe;

        GuideManager.instance.SetComponentForKey("SuperstarDetailDialog", this);
    }

    void OnEnable()
    {
        InventoryManager.instance.OnInventoryChanged += OnInvChanged;
        TeammateManager.instance.OnTeammateUpgrade += OnTeammateUpgraded;

        OnInvChanged("perk_point", 0);
        // Registered on each enable because OnDisable removes the key; Start also registers it on
        // first activation.
        GuideManager.instance.SetComponentForKey("SuperstarDetailDialog", this);
    }

    void OnDisable()
    {
        InventoryManager.instance.OnInventoryChanged -= OnInvChanged;
        TeammateManager.instance.OnTeammateUpgrade -= OnTeammateUpgraded;

        // The epic text is an existing child reused across upgrades, so it is only reset and
        // hidden; the star copy is created per upgrade, so it is destroyed and the field cleared.
        if (_epicText != null)
        {
            _epicText.ResetStatus();
            _epicText.gameObject.SetActive(false);
        }

        if (_epicStars != null)
        {
            _epicStars.ResetStatus();
            Destroy(_epicStars.gameObject);
            _epicStars = null;
        }

        if (OnSuperstarDetailClose != null)
        {
            OnSuperstarDetailClose();
        }

        GuideManager.instance.RemoveComponentForKey("SuperstarDetailDialog");
    }

    public void UpgradeButtonPressed()
    {
        // Every panel holds the same teammate after Show, so the last one serves as the source.
        TeammatePanel bottomPannel = _teammatePanels.GetLast();

        GameController.instance.upgradeCardDialog.UpgradeTeammate(bottomPannel.teammate as Teammate);
    }

    public void ShowEpicUpgrade()
    {
        StartCoroutine(EpicUpgradeRoutine());
    }

    private IEnumerator EpicUpgradeRoutine()
    {
        _epicText = GetComponentInChildren<EpicElement>(true);
        _epicText.gameObject.SetActive(true);

        // The handler clears OnDoneBeingEpic after its first run, so handlers from earlier
        // upgrades don't pile up on the reused element.
        _epicText.OnDoneBeingEpic += () =>
        {
            StartCoroutine(DelayedDisable(_epicText.gameObject, 0.6f));
            _epicText.OnDoneBeingEpic = null;
        };
        _epicText.BeEpic();

        RectTransform epicRect = _epicText.GetComponent<RectTransform>();
        TeammateGradeStars starContainer = GetComponentInChildren<TeammateGradeStars>();

        if (starContainer != null)
        {
            // Disabling the stars component during Instantiate leaves it disabled in the copy; the
            // original is re-enabled right after.
            starContainer.enabled = false;
            GameObject starCopy = Instantiate(starContainer.gameObject);
            starContainer.enabled = true;

            starCopy.gameObject.SetActive(false);
            starCopy.GetComponent<AlliedCombatantStateActivator>().enabled = false;

            // The copy goes under the banner's parent with the banner's anchors, is sized 250 by
            // 80 through its offsets, and is then shifted 100 units down.
            RectTransform starTrans = starCopy.GetComponent<RectTransform>();
            Vector2 starSize = new Vector2(250, 80);
            starTrans.SetParent(_epicText.transform.parent, false);
            starTrans.anchorMin = epicRect.anchorMin;
            starTrans.anchorMax = epicRect.anchorMax;
            starTrans.anchoredPosition = epicRect.anchoredPosition;
            starTrans.offsetMin = -0.5f * starSize;
            starTrans.offsetMax = 0.5f * starSize;
            starTrans.anchoredPosition += new Vector2(0, -100);

            starCopy.gameObject.AddComponent<CanvasGroup>();
            _epicStars = starCopy.gameObject.AddComponent<EpicElement>();

            yield return new WaitForSeconds(0.3f);
            starCopy.gameObject.SetActive(true);
            _epicStars.BeEpic();
            _epicStars.OnDoneBeingEpic += () =>
            {
                // The star copy is destroyed 0.3 seconds after its effect ends; the field is
                // cleared at once so OnDisable won't handle it again.
                StartCoroutine(DelayedDisable(_epicStars.gameObject, 0.3f, true));
                _epicStars = null;
            };
        }
    }

    /// <summary>
    /// Unity stops coroutines when this object is deactivated, so if the dialog closes first the
    /// wait never finishes and OnDisable does the cleanup instead.
    /// </summary>
    IEnumerator DelayedDisable(GameObject obj, float delay, bool destroy = false)
    {
        yield return new WaitForSeconds(delay);

        if (destroy)
            Destroy(obj);
        else
            obj.gameObject.SetActive(false);
    }

    /// <summary>
    /// Right moves to the previous teammate in the combined order and left to the next. With a team
    /// of 3 and a collection of 5, swiping right at team index 0 shows the collection's last
    /// teammate, and swiping left at collection index 4 shows team member 0. An empty first
    /// collection makes the battle team wrap on itself.
    /// </summary>
    public void Swipe(bool right)
    {
        List<Teammate> battleTeam = CombatManager.instance.GetTeammates();
        battleTeam.RemoveAll((t) => t == null);
        CardCollectionContainer allTeammates = TeammatesTab.instance.cardCollectionContainers[0];

        if (battleTeam.Contains(_teammate))
        {
            int battleIndex = battleTeam.IndexOf(_teammate);

            if (right)
            {
                if (battleIndex == 0)
                {
                    if (allTeammates.TeammateCount() > 0)
                        Show(allTeammates.GetLastTeammate());
                    else
                        Show(battleTeam.Last());
                }
                else
                {
                    Show(battleTeam[battleIndex - 1]);
                }
            }
            else
            {
                if (battleIndex == battleTeam.Count - 1)
                {
                    if (allTeammates.TeammateCount() > 0)
                        Show(allTeammates.GetFirstTeammate());
                    else
                        Show(battleTeam[0]);
                }
                else
                {
                    Show(battleTeam[battleIndex + 1]);
                }
            }
        }
        else
        {
            CardCollectionContainer[] collections = TeammatesTab.instance.cardCollectionContainers;

            for (int i = 0; i < collections.Length; i++)
            {
                int collectionIndex = collections[i].IndexOfTeammate(_teammate);

                if (collectionIndex != -1)
                {
                    if (right)
                    {
                        // Only the first collection joins up with the battle team, and only when
                        // the team is not empty.
                        if (collectionIndex == 0 && collections[i] == allTeammates && battleTeam.Count > 0)
                        {
                            Show(battleTeam.Last());
                        }
                        else
                        {
                            Show(collections[i].GetTeammateBefore(collectionIndex));
                        }
                    }
                    else
                    {
                        if (collectionIndex == collections[i].TeammateCount() - 1 && collections[i] == allTeammates && battleTeam.Count > 0)
                        {
                            Show(battleTeam[0]);
                        }
                        else
                        {
                            Show(collections[i].GetTeammateAfter(collectionIndex));
                        }
                    }
                    break;
                }
            }
        }
    }
}
