/*
 * Fills a scrolling list with panels for announcement strings, a live event, objectives and groups
 * of timed packs, in the order produced by GetExpectedComposition. UpdateComposition recomputes
 * that list once per whole second of unscaled time and rebuilds the children only when they no
 * longer match it. GetExpectedComposition reads and, when asked, writes PlayerPrefs timestamps and
 * the admin message. OnDisable calls it in saving mode so the current contents are marked as
 * viewed. The static HasContentToShow lets callers decide whether to open the carousel without an
 * instance.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using GameAnalyticsSDK;
using I2.Loc;
using IdleEngine.Assets;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LaunchCarousel : TimedDealPanel {
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private EventPanel eventPanelPrefab;
	[SerializeField]
	private AnnouncementPanel announcementPanelPrefab;
	[SerializeField]
	private IncentivizedObjectivePanel incentivizedObjPrefab;

    int lastTime, newTime;
    bool started;

    // Use this for initialization
    void Start () {
        // OnEnable runs before Start on the first activation; the flag keeps OnEnable from
        // building until Start has.
        started = true;
        UpdateComposition();
    }
	
	// Update is called once per frame
	void Update () {
        newTime = (int)Time.unscaledTime;
        if (newTime != lastTime) {
            UpdateComposition();
            lastTime = newTime;
        }
	}

    void OnEnable() {
        if (started) {
            UpdateComposition();
        }

		if (scrollRect != null) {
			// A vertical normalized position of 1 is the top, so every opening starts scrolled to
			// the first item.
			scrollRect.verticalNormalizedPosition = 1f;
		}

        // Starts IAP initialization whenever the manager reports it has not been initialized.
        if (!Singleton<IAPManager>.instance.IsInitialized()) {
            Singleton<IAPManager>.instance.InitializePurchasing();
        }
    }

    void OnDisable() {
        // The returned list is discarded. The call is made for its side effects: it saves the
        // viewed timestamps, passes true to GetMessagesOfTheDay and clears the admin message.
        GetExpectedComposition(true);
    }


    void UpdateComposition() {
		List<object> expectedComposition = GetExpectedComposition();

        bool rebuild = false;
        int numChildren = scrollRect.content.transform.childCount;
        // A different child count forces a rebuild without checking the items.
        if (numChildren != expectedComposition.Count) {
            rebuild = true;
        }
        if (!rebuild) {
            // Only children with an EventPanel or a PackCategoryWidget are checked. Announcement
            // and objective panels are never compared, so changed text with the same count keeps
            // the old panels.
            for (int i = 0; i < numChildren; i++) {
                object entry = expectedComposition[i];
                Transform child = scrollRect.content.transform.GetChild(i);
                EventPanel eventPanel = child.GetComponent<EventPanel>();
                PackCategoryWidget packCategoryWidget = child.GetComponent<PackCategoryWidget>();
                if (eventPanel != null) {
                    // Events are matched by reference, and so are the packs below, compared
                    // position by position after the counts agree.
                    if (!(entry is LiveEvent) || eventPanel.liveEvent != entry as LiveEvent) {
                        rebuild = true;
                        break;
                    }
                } else if (packCategoryWidget != null) {
                    if (!(entry is List<Package>)) {
                        rebuild = true;
                        break;
                    }
                    List<Package> list = entry as List<Package>;
                    if (packCategoryWidget.packs.Count != list.Count) {
                        rebuild = true;
                        break;
                    }
                    for (int j = 0; j < packCategoryWidget.packs.Count; j++) {
                        if (list[j] != packCategoryWidget.packs[j]) {
                            rebuild = true;
                            break;
                        }
                    }
                    // The inner break only leaves the pack loop; this one leaves the child loop
                    // too.
                    if (rebuild) {
                        break;
                    }
                }
            }
        }

        if (rebuild) {
            BuildComposition(expectedComposition);
        }
    }

    void BuildComposition(List<object> expectedComposition) {
        scrollRect.content.transform.DestroyAllChildren();

        for (int i = 0; i < expectedComposition.Count; i++) {
            // Each entry picks its panel by runtime type: string, LiveEvent or Objective. Anything
            // else is treated as a List<Package>.
            if (expectedComposition[i] is string) {
                AnnouncementPanel newAnnouncementPanel = GameObject.Instantiate(announcementPanelPrefab);
                newAnnouncementPanel.transform.SetParent(scrollRect.content, false);

				newAnnouncementPanel.announcement.text = expectedComposition[i] as string;
                
            } else if (expectedComposition[i] is LiveEvent) {
                EventPanel newEventPanel = GameObject.Instantiate(eventPanelPrefab);
                newEventPanel.transform.SetParent(scrollRect.content, false);

                newEventPanel.SetLiveEvent(expectedComposition[i] as LiveEvent);
            } else if (expectedComposition[i] is Objective) {
				IncentivizedObjectivePanel panel = GameObject.Instantiate(incentivizedObjPrefab);
				panel.transform.SetParent(scrollRect.content, false);

				panel.SetObjective(expectedComposition[i] as Objective);
				panel.trackingTag = "Announcements";
			} else {
                List<Package> list = expectedComposition[i] as List<Package>;
                SetupPackCategoryWidget(null, list);
            }
        }
    }

    public static bool HasContentToShow() {
        return GetExpectedComposition().Count > 0;
    }

    static List<object> GetExpectedComposition(bool saveTimestamps = false) {
        DateTime lastViewed;
        // A missing or unparseable value falls back to DateTime.MinValue. A stored value is
        // written as UTC with a trailing Z, which TryParse reads into local time, and
        // ToUniversalTime converts it back to UTC.
        string lastViewedString = PlayerPrefs.GetString("lastViewedCarousel");
        if (String.IsNullOrEmpty(lastViewedString) ||
            !DateTime.TryParse(lastViewedString, out lastViewed)) {
            lastViewed = DateTime.MinValue;
        } else {
            lastViewed = lastViewed.ToUniversalTime();
        }

        DateTime lastViewedCarouselEvents;
        string lastViewedCarouselLiveEventsString = PlayerPrefs.GetString("lastViewedCarouselEvents");
        if (String.IsNullOrEmpty(lastViewedCarouselLiveEventsString) ||
            !DateTime.TryParse(lastViewedCarouselLiveEventsString, out lastViewedCarouselEvents)) {
            lastViewedCarouselEvents = DateTime.MinValue;
        } else {
            lastViewedCarouselEvents = lastViewedCarouselEvents.ToUniversalTime();
        }

        List<object> composition = new List<object>();

        List<Package> allTimedPacks = Singleton<InventoryManager>.instance.GetTimedPackages(lastViewed);
        List<List<Package>> groupedPacks = Singleton<InventoryManager>.instance.GroupTimedPackagesByEventAndType(allTimedPacks);
        for (int i = 0; i < groupedPacks.Count; i++) {
            composition.Add(groupedPacks[i]);
        }

        LiveEvent activeEvent = Singleton<LiveEventsManager>.instance.FindActiveEvent();
        // The event is shown only if it exists, has not been joined and started after the last
        // save of the events timestamp. After that save, the same event stays hidden until one
        // with a later start appears.
        if (activeEvent != null && !activeEvent.HasJoined() && lastViewedCarouselEvents < activeEvent.start) {
            composition.Add(activeEvent);

            if (saveTimestamps) {
                PlayerPrefs.SetString("lastViewedCarouselEvents",
                    System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
            }
        }

		List<string> motd = Singleton<BackendManager>.instance.GetMessagesOfTheDay(saveTimestamps);
		for (int i = 0; i < motd.Count; i++) {
			composition.Add(motd[i]);
		}

        // The resulting order is: strings, then the live event, then pack groups whose first
        // package identifier starts with "starter_pack", then objectives, then other pack groups.
        // Indexing [0] assumes every pack group has at least one package. List.Sort is not stable,
        // so items that compare equal may change places.
        composition.Sort(delegate(object x, object y) {
            if (x == y) {
                return 0;
            } else if (x is string) {
				return -1;
			} else if (y is string) {
				return 1;
			} else if (x is LiveEvent) {
				return -1;
			} else if (y is LiveEvent) {
				return 1;
			} else if (x is List<Package> && (x as List<Package>)[0].Identifier.StartsWith("starter_pack")) {
				return -1;
			} else if (y is List<Package> && (y as List<Package>)[0].Identifier.StartsWith("starter_pack")) {
				return 1;
			} else if (x is Objective && y is Objective) {
				return 0;
			} else if (x is Objective) {
				return -1;
			} else if (y is Objective) {
				return 1;
			} else if (x is List<Package> && y is List<Package>) {
				return 0; //don't have any relative ordering for packages, yet
			} else if (x is List<Package>) {
				return -1;
			} else {
				return 1;
			}
        });

		//prepend admin message if we have one
		if (!String.IsNullOrEmpty(Singleton<SaveManager>.instance.AdminMessage)) {
			// Inserted after the sort, so the admin message is always first.
			composition.Insert(0, Singleton<SaveManager>.instance.AdminMessage);
		}

		if (saveTimestamps) {
			// The admin message is cleared on any save, whether or not it was shown.
			Singleton<SaveManager>.instance.AdminMessage = null; //clear whether used or not.

			PlayerPrefs.SetString("lastViewedCarousel",
				System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
			// Save flushes this key and the events key written above.
			PlayerPrefs.Save();
		}

        return composition;
	}
}
