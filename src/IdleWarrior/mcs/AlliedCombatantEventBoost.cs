/*
 * Shows whether the teammate on the enclosing combatant panel currently has a live-event boost,
 * and restyles the panel to match. The panel, teammate, player, live-event and time-change
 * notifications all lead into UpdateState. UpdateState works out a boost multiplier, and any value
 * above 1 turns on the glow and swaps in the boosted star and border sprites. Otherwise it
 * restores the border sprite saved in Start. After each change, the glow and border copy the
 * greyscale material that AlliedCombatantImage reports, so a greyed-out card stays grey even when
 * it is boosted.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine;
using IdleEngine.Modules;
using IdleEngine.Models;

/// <summary>
/// This script is on the combatant panel and will highlight the panel if the teammate
/// is currently boosting due to a live event. It also updates stars
/// </summary>
public class AlliedCombatantEventBoost : MonoBehaviour, DateTimeCheatUsedListener {
    const string LOC_LIVE_EVENT_BOOST_NUM = "UI/Card/AlliedCombatant/LiveEventBoostNum";

    [SerializeField]
    private Image glow;
    [SerializeField]
    private TeammateGradeStars teammateGradeStars;
    [SerializeField]
    private Sprite m_BoostedStarSprite;
    [SerializeField]
    private Material greyscale;
    [SerializeField]
    private Image borderImageObj;
    [SerializeField]
    private Sprite m_BoostedBorderSprite;
    [SerializeField]
    private AlliedCombatantImage m_AlliedCombatantImage;

    private Sprite m_BorderSprite;
    AlliedCombatantPanel owner;

    /// <summary>
    /// The owner panel is looked up in Awake so that Start can subscribe to it; every later handler
    /// dereferences owner.
    /// </summary>
    void Awake() {
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    void Start () {
        owner.OnTeammateChanged += OnTeammateChanged;

        TeammateManager.instance.OnTeammateUnlocked += OnTeammateUnlocked;
        // A change of the player's combatant type uses the unlock handler, so it also refreshes
        // only when the changed combatant is the one this panel shows.
        PlayerManager.instance.OnPlayerCombatantTypeChanged += OnTeammateUnlocked;

        LiveEventsManager.instance.OnJoinLiveEvent += OnJoinLiveEvent;

        // The sprite is saved before UpdateState runs, because UpdateState may replace it with the
        // boosted border and later needs the saved one to put back.
        m_BorderSprite = borderImageObj.sprite;

        UpdateState();
    }

    void OnDestroy() {
        owner.OnTeammateChanged -= OnTeammateChanged;

        TeammateManager.instance.OnTeammateUnlocked -= OnTeammateUnlocked;
        PlayerManager.instance.OnPlayerCombatantTypeChanged -= OnTeammateUnlocked;

        LiveEventsManager.instance.OnJoinLiveEvent -= OnJoinLiveEvent;
    }

    public void OnJoinLiveEvent(LiveEvent eventJoined) {
        UpdateState();
    }

    public void OnTeammateChanged(IAlliedCombatant teammate) {
        UpdateState();
    }

    public void OnTeammateUnlocked(IAlliedCombatant teammate) {
		if(owner.teammate == teammate) {
			UpdateState();
		}
    }

	/// <summary>
	/// Called through DateTimeCheatUsedListener; the boost depends on the current time, so it is
	/// recomputed.
	/// </summary>
	public void TimeChanged() {
		UpdateState();
	}

    private void UpdateState() {
        // A multiplier of 1 means no boost. It stays 1 when the panel has no owner or teammate,
        // which turns the glow off.
        double boost = 1.0f;

        if(owner != null && owner.teammate != null) {
            if (owner.location == AlliedCombatantPanel.Location.PackagePreview) {
                boost = owner.teammate.GetSpecificLiveEventCharacterBoost(owner.cardPackagePreviewAssociatedEventId);

                // If this card belongs to the currently active event and that event has not ended yet (i.e not in collection period), just go with the boost
                bool cardBelongsToPreviouslyCollectedEvent = false;
                // The boost is reset to 1 only when there is no active event, or the event has
                // ended and the card is not flagged as belonging to it. While an event is still
                // running, the event-specific boost is kept as it is.
                LiveEvent activeEvent = LiveEventsManager.instance.FindActiveEvent();

                if (LiveEventsManager.instance.InEventAndEventCurrentlyActive(activeEvent)) {
                    cardBelongsToPreviouslyCollectedEvent = activeEvent.config.identifier == owner.cardPackagePreviewAssociatedEventId;
                }
                if(activeEvent == null || activeEvent.EventEnded()) {
                    if (!cardBelongsToPreviouslyCollectedEvent) {
                        boost = 1.0f;
                    }
                }
            } else {
                boost = owner.teammate.GetCurrentLiveEventCharacterBoost();

                if (boost > 1.0) {
                    LiveEvent currentLiveEvent = LiveEventsManager.instance.FindActiveEvent();

                    if(LiveEventsManager.instance.InEventAndEventCurrentlyActive(currentLiveEvent)) {
                        // CancelInvoke clears any earlier scheduled refresh so that only one is
                        // ever pending. The new refresh fires just after the event ends, which
                        // drops the glow without any other trigger. For example, a TimeLeft of 30
                        // schedules UpdateState in 30.1 seconds.
                        CancelInvoke();
                        float fEventEndLocalTimeStarInvoke = (float)currentLiveEvent.TimeLeft() + 0.1f;
                        Invoke("UpdateState", fEventEndLocalTimeStarInvoke);
                    }
                }
            }
        }

        if(boost > 1.0f) {
            glow.enabled = true;

            SetImageGrayscaleAsNecessary(glow);

            // Stars get boosted sprite
            teammateGradeStars.SetFullStarSprites(m_BoostedStarSprite);

            // Border gets boosted sprite
            if(borderImageObj != null && borderImageObj.sprite != m_BoostedBorderSprite) {
                borderImageObj.sprite = m_BoostedBorderSprite;
            }
            SetImageGrayscaleAsNecessary(borderImageObj);
        } else {
            glow.enabled = false;

            SetImageGrayscaleAsNecessary(glow);

			// Stars return to normal sprite
			teammateGradeStars.SetFullStarSprites(null);

            if(m_BorderSprite != null && borderImageObj != null && borderImageObj.sprite != m_BorderSprite) {
                borderImageObj.sprite = m_BorderSprite;
            }
            SetImageGrayscaleAsNecessary(borderImageObj);
        }
    }

    /// <summary>
    /// Copies the card image's greyscale state onto a decorative image. Clearing the material to
    /// null only happens when this class had set greyscale, so any other material is left alone.
    /// </summary>
    private void SetImageGrayscaleAsNecessary(Image image) {
        if (m_AlliedCombatantImage == null) {
            EditorLog.LogWarning("m_AlliedCombatantImage is null in AlliedCombatantEventBoost.");
            return;
        }

        if (m_AlliedCombatantImage.IsGreyScale()) {
            if (image.material != this.greyscale) {
                image.material = this.greyscale;
            }
        } else {
            if (image.material == this.greyscale) {
                image.material = null;
            }
        }
    }
}
