/*
 * Builds the events tab as a vertical list of timed package groups and at most one live event, and
 * keeps that list matched to game state. Each second, and on every enable after the first Start,
 * UpdateComposition asks GetExpectedComposition for the wanted entries in order and compares them
 * with the scroll content's children. Any difference in count, type or identity destroys all
 * children, and BuildComposition then instantiates fresh ones. The scroll is reset to the top
 * whenever the panel starts or is re-enabled, and enabling also starts in-app purchase setup if it
 * is not ready.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;
using System.Collections.Generic;
using System.Collections;


public class EventsPanel : TimedDealPanel {

    [SerializeField] ScrollRect scrollRect;
    [SerializeField] EventPanel eventPanelPrefab;
    [SerializeField] EventPackagePanel eventPackagePrefab;
    [SerializeField] IncentivizedObjectivePanel incentivizedObjPanel;

    [SerializeField] RevealCardDialog revealCardDialog;
    [SerializeField] public PurchasePackDialog purchasePackDialog;

    int lastTime;
    int newTime;

    /// <summary>
    /// Set at the end of Start. OnEnable uses it to skip its work on the first enable, which Start
    /// already covers, and SetScroll uses it to wait a frame.
    /// </summary>
    bool started = false;

    void Start()
    {
        UpdateComposition();
        StartCoroutine(SetScroll());

        started = true;
    }

    void Update()
    {
        newTime = (int)Time.unscaledTime;
        // Update every Second
        if (newTime != lastTime)
        {
            UpdateComposition();
            lastTime = newTime;
        }
    }

    void OnEnable()
    {
        if (started)
        {
            UpdateComposition();
            StartCoroutine(SetScroll());
        }

        if (!IAPManager.instance.IsInitialized())
        {
            IAPManager.instance.InitializePurchasing();
        }
    }

    IEnumerator SetScroll()
    {
        // When called from Start, started is still false, so the position is set one frame later;
        // from OnEnable after startup it is set at once. The value 1 is the top of the list.
        if (!started)
        {
            yield return null;
        }
        scrollRect.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Reaches the close logic through the CloseTabButton among this panel's children; EventPanel
    /// calls this after opening an event.
    /// </summary>
    public void CloseButtonClicked()
    {
        GetComponentInChildren<CloseTabButton>().OnClick();
    }

    void UpdateComposition()
    {
        List<object> expectedComposition = GetExpectedComposition();

        bool rebuild = false;

        // Match against current composition
        int currentActivePres = scrollRect.content.transform.childCount;
        // Children are compared by index, so child order must equal the composition order.
        if (currentActivePres != expectedComposition.Count)
        {
            rebuild = true;
        }

        if (!rebuild)
        {
            // Check content
            for (int i = 0; i < currentActivePres; i++)
            {
                object inventoryItem = expectedComposition[i];
                Transform child = scrollRect.content.transform.GetChild(i);

                EventPanel panel = child.GetComponent<EventPanel>();
                // A child with neither component is not checked further, so for it only the total
                // count matters.
                PackCategoryWidget w = child.GetComponent<PackCategoryWidget>();

                if (panel != null)
                {
                    // Events are compared by reference, so a different LiveEvent object holding
                    // the same data still forces a rebuild.
                    if (!(inventoryItem is LiveEvent) || panel.liveEvent != (inventoryItem as LiveEvent))
                    {
                        rebuild = true;
                        break;
                    }
                }
                else if (w != null)
                {
                    if (!(inventoryItem is List<Package>))
                    {
                        rebuild = true;
                        break;
                    }

                    List<Package> pack = (inventoryItem as List<Package>);

                    // A package group matches only if it holds the same packages in the same
                    // order. The inner break leaves only the inner loop, which is why rebuild is
                    // checked again after it.
                    if (w.packs.Count != pack.Count)
                    {
                        rebuild = true;
                        break;
                    }

                    for (int j = 0; j < w.packs.Count; j++)
                    {
                        if (pack[j] != w.packs[j])
                        {
                            rebuild = true;
                            break;
                        }
                    }

                    if (rebuild)
                    {
                        break;
                    }
                }
            }
        }

        if (rebuild)
        {
            BuildComposition(expectedComposition);
        }
    }

    void BuildComposition(List<object> expectedComposition)
    {
        // Rebuilds from scratch instead of patching, so the child order always follows
        // expectedComposition.
        scrollRect.content.DestroyAllChildren();

        for (int i = 0; i < expectedComposition.Count; i++)
        {
            if (expectedComposition[i] is LiveEvent)
            {
                EventPanel panel = Instantiate(eventPanelPrefab) as EventPanel;
                panel.transform.SetParent(scrollRect.content, false);
                panel.SetLiveEvent(expectedComposition[i] as LiveEvent);
            }
            else if (expectedComposition[i] is Objective)
            {
                IncentivizedObjectivePanel panel = Instantiate(incentivizedObjPanel);
                panel.transform.SetParent(scrollRect.content, false);
                panel.SetObjective(expectedComposition[i] as Objective);
                panel.trackingTag = "Events";
            }
            else
            {
                // Any entry that is neither a LiveEvent nor an Objective is treated as a List of
                // Package.
                List<Package> allPacks = (expectedComposition[i] as List<Package>);
                PackCategoryWidget w = SetupPackCategoryWidget(null, allPacks);
            }
        }

    }

    List<object> GetExpectedComposition()
    {
        List<object> composition = new List<object>();

        // Packages of "event_pack" and "event_bundle" are merged before grouping, and each group
        // becomes one entry.
        List<Package> allPacks = InventoryManager.instance.GetTimedPackages("event_pack", false);
        allPacks.AddRange(InventoryManager.instance.GetTimedPackages("event_bundle", false));

        List<List<Package>> packList = InventoryManager.instance.GroupTimedPackagesByEventAndType(allPacks);

        for (int i = 0; i < packList.Count; i++)
        {
            composition.Add(packList[i]);
        }

        List<LiveEvent> events = LiveEventsManager.instance.GetSortedEvents();
        LiveEvent upcomingEvent = null;
        // Only one event is picked. The first joined event with an unclaimed reward ends the
        // search. Otherwise an active event replaces any earlier pick, and a future event is taken
        // only if nothing is picked yet or it starts earlier than the current pick. For example,
        // with no joined or active events and starts in 2 h and 1 h, the 1 h event is chosen.
        for (int i = 0; i < events.Count; i++)
        {
            LiveEvent e = events[i];

            //PRIORITIZE COLLECTION OF PAST EVENTS FIRST
            if (e.HasJoined() && !e.ClaimedReward())
            {
                upcomingEvent = e;
                break;
            }

            //PICK UPCOMING EVENT. NOTE THAT COLLECTABLE EVENTS WILL ALWAYS BE IN FRONT OF ACTIVE EVENTS SINCE IT WILL ALWAYS BE IN THE PAST
            if (e.IsActive())
            {
                upcomingEvent = e;
            }
            else if (e.start > BackendManager.instance.GetTime(true, true, false))
            {
                if (upcomingEvent == null || (e.start < upcomingEvent.start))
                {
                    upcomingEvent = e;
                }
            }
        }


        if (upcomingEvent != null)
            composition.Add(upcomingEvent);

        // Resulting order: joined events with no time left, then active or joined events, then
        // other events, then objectives, then package groups. List.Sort is not stable, so entries
        // of the same kind have no defined order among themselves.
        composition.Sort((x, y) =>
            {
                //SORT EVENTS BEFORE PACKS, EVENT TOKEN PACKAGES BEFORE TIMED PACKAGES
                if (x == y)
                    return 0;

                if (x is LiveEvent && (x as LiveEvent).HasJoined() && (x as LiveEvent).TimeLeft() <= 0)
                    return -1;
                if (y is LiveEvent && (y as LiveEvent).HasJoined() && (y as LiveEvent).TimeLeft() <= 0)
                    return 1;

                if (x is LiveEvent)
                {
                    if ((x as LiveEvent).IsActive() || (x as LiveEvent).HasJoined())
                        return -1;
                }
                if (y is LiveEvent)
                {
                    if ((y as LiveEvent).IsActive() || (y as LiveEvent).HasJoined())
                        return 1;
                }


                if (x is LiveEvent)
                    return -1;
                if (y is LiveEvent)
                    return 1;

                if (x is Objective && y is Objective)
                    return 0;
                if (x is Objective)
                    return -1;
                if (y is Objective)
                    return 1;


                if (x is List<Package> && y is List<Package>)
                    return 0;
                if (x is List<Package>)
                    return -1;

                return 1;
            });

        return composition;
    }

}
