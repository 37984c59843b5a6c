/*
 * Runs the main first-time tutorial as a guide of its own and serves as the hub for the other
 * guides. It owns the overlay elements that steps use (blocker, spotlight, two character dialogs,
 * tap fingers, arrow and big text). Most are built from a Resources prefab on first use, then
 * hidden and reused; big text is created by BigTextManager and destroyed. After each add,
 * EnsureProperLayering re-sorts them. ActiveGuide is the lock that guides set on start and clear
 * on finish. The handlers hooked up by AttachGuideListeners call AttemptOtherGuides on opponent,
 * tab and player-level changes, and that call starts at most one other guide, in a fixed priority
 * order.
 */
using I2.Loc;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuideManager : GuidedGameplay<GuideManager>
{
    #region Constants

    /// <summary>
    /// Perk identifiers read by PlayerHasAlreadyLevelCappedAFTUEPerk.
    /// </summary>
    private const string PLAYER_DAMAGE_PERK = "Player-0";
    private const string TEAMMATE_FTUE_PERK = "Teammate-kofi_kingston-0";

    #endregion

    #region Member Variables
    
    /// <summary>
    /// Lets steps hand objects to each other by string key; created in Awake and emptied on Reset.
    /// </summary>
    private Dictionary<string, object> _components;

    /// <summary>
    /// Type name of the guide now running, or null when none; the other guides' CanGuideStart
    /// return false while it is set.
    /// </summary>
    public string ActiveGuide;

    public TapBlocker Blocker;

    public OverlayWithCutout Spotlight;

    public CharacterDialog LeftCharacterDialog;

    public CharacterDialog RightCharacterDialog;

    /// <summary>
    /// Built with two entries on the first AddFingers call and reused afterwards.
    /// </summary>
    public TapFinger[] Fingers;

    public TapArrow Arrow;

    public EpicElement BigText;

    #endregion

    #region Core Methods
    
    protected override void Awake()
    {
        base.Awake();

        _components = new Dictionary<string, object>();

        LoadSteps();

        ProcessSkipped();
    }

    private void ProcessSkipped()
    {
    }

    private void LoadSteps()
    {
        AddSteps(new List<GuideStep>()
        {
            new GuideSteps.Tutorial.TryAndBeat(),
            new GuideSteps.Tutorial.FightTripleH(),
            new GuideSteps.Tutorial.TapToAttack(),
            
            new GuideSteps.Tutorial.DontHaveAChance(),
            new GuideSteps.Tutorial.TripleHAttacks(),
            new GuideSteps.Tutorial.CenaArrives(),
            new GuideSteps.Tutorial.CenaAddresses(),
            new GuideSteps.Tutorial.CenaAttacks(),
            new GuideSteps.Tutorial.TripleHLeaves(),
            new GuideSteps.Tutorial.CenaAdvice(),

            new GuideSteps.Tutorial.Stage1(),
            new GuideSteps.Tutorial.TapToBeat(),
            new GuideSteps.Tutorial.LevelPlayer(),
            new GuideSteps.Tutorial.WaitSomeStages(),

            new GuideSteps.Tutorial.FreePack(),
            new GuideSteps.Tutorial.OpenFreePack(),
            new GuideSteps.Tutorial.AutoHire(),

            new GuideSteps.Tutorial.ExplainTeammate(),
            new GuideSteps.Tutorial.KeepTapping(),
            new GuideSteps.Tutorial.YoureReady(),
            new GuideSteps.Tutorial.MainEvent(),
            new GuideSteps.Tutorial.WaitSignature(),
            new GuideSteps.Tutorial.DoSignature(),

            new GuideSteps.Tutorial.WaitLevelTeammates(),
            new GuideSteps.Tutorial.LevelTeammates(),
            new GuideSteps.Tutorial.ExplainIdle(),

            new GuideSteps.Tutorial.PromptNotifs()
        });
    }

    /// <summary>
    /// Places no conditions of its own on the main tutorial.
    /// </summary>
    public override bool CanGuideStart()
    {
        return true;
    }

    public override bool GuideStart()
    {
        if (!base.GuideStart())
            return false;

        ActiveGuide = this.GetType().Name;

        return true;
    }

    public override bool CheckIfFinished()
    {
        if (!base.CheckIfFinished())
            return false;

        ActiveGuide = null;
        return true;
    }

    public override void LogCurrentStep()
    {
        // Past the last step there is nothing to log, and this also guards the _steps index below.
        if (_currentStepIndex >= _steps.Count)
        {
            return;
        }

        GuideStep step = _steps[_currentStepIndex];

        // Step numbers are sent 1-based, e.g. index 0 is logged as "Tutorial Step 1".
        Singleton<AnalyticsManager>.instance.TagEvent("Tutorial Step " + (_currentStepIndex + 1), new Dictionary<string, object> {
            { "Guide Name", "Initial Tutorial" },
            { "Step Number", _currentStepIndex + 1 },
            { "Step Name", step != null ? step.GetType().Name : "Finished" }
        });

        // The completion event fires when the last step is logged; with only the 27 steps of
        // LoadSteps in the list, that is index 26.
        if (_currentStepIndex == _steps.Count - 1)
        {
            Singleton<AppsFlyerManager>.instance.TrackEvent("af_tutorial_completion", new Dictionary<string, string> {
				{ "af_content_id", "tutorial" }
			});
        }
    }

    #endregion

    #region Save Methods

    public override void LoadCurrentStep()
    {
        // Progress is kept under the PlayerPrefs key TutorialStep; GetInt returns 0 when the key
        // is absent, so a new player starts at the first step.
        _currentStepIndex = PlayerPrefs.GetInt("TutorialStep");
    }
    
    public override void SaveCurrentStep()
    {
        PlayerPrefs.SetInt("TutorialStep", _currentStepIndex);
        // PlayerPrefs.Save writes to disk now, so progress survives an abrupt quit.
        PlayerPrefs.Save();
    }
    
    public override void Reset()
    {
        base.Reset();
        _components.Clear();
        LoadSteps();
        // Clearing the lock lets other guides start again after a reset.
        ActiveGuide = null;
    }

    #endregion

    #region Components

    public bool SetComponentForKey(string key, object component, bool force = false)
    {
        // Without force, an existing non-null entry is kept and false is returned; a key mapped to
        // null counts as empty and is overwritten.
        if (!force && ComponentForKey(key) != null)
            return false;

        _components[key] = component;
        return true;
    }

    public object ComponentForKey(string key)
    {
        object comp = null;
        // TryGetValue leaves comp null for a missing key, so a missing key and a stored null look
        // the same to callers.
        _components.TryGetValue(key, out comp);
        return comp;
    }

    public void RemoveComponentForKey(string key)
    {
        _components.Remove(key);
    }

    #endregion

    #region Blocker

    public TapBlocker AddBlocker(GameObject blockerParent)
    {
        // The first call builds the blocker from its prefab; later calls reactivate the same
        // instance and call its Reset.
        if (Blocker == null)
        {
            GameObject tmp = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/TapBlocker"));
            Blocker = tmp.GetComponent<TapBlocker>();
        }
        else
        {
            Blocker.gameObject.SetActive(true);
            Blocker.Reset();
        }
        
        Blocker.TimeAdded = System.DateTime.Now;
        Blocker.transform.SetParent(blockerParent.transform, false);
        // The blocker is added fully transparent each time, so something else must raise the alpha
        // for it to show.
        Blocker.GetComponent<CanvasGroup>().alpha = 0;

        EnsureProperLayering();

        // The back button stays off until RemoveBlocker or RemoveSpotlight runs, and either one
        // turns it back on.
        Singleton<BackButtonManager>.instance.backButtonEnabled = false;

        return Blocker;
    }

    public void RemoveBlocker()
    {
        if (Blocker != null)
        {
            // Deactivated rather than destroyed, so AddBlocker can reuse it.
            Blocker.gameObject.SetActive(false);
            Singleton<BackButtonManager>.instance.backButtonEnabled = true;
        }
    }

    #endregion

    #region Spotlight

    public OverlayWithCutout AddSpotlight(GameObject spotlightParent, GameObject targetObject, Texture2D alphaMask = null)
    {
        if (Spotlight == null)
        {
            GameObject tmp = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/SpotlightOverlay"));
            Spotlight = tmp.GetComponent<OverlayWithCutout>();
        }

        // The click flag and timestamp are reset for each new target, so an earlier click does not
        // carry over.
        Spotlight.HasBeenClicked = false;
        Spotlight.TimeAdded = System.DateTime.Now;
        Spotlight.transform.SetParent(spotlightParent.transform, false);
        // The cast needs a UI object; a target without a RectTransform throws
        // InvalidCastException.
        Spotlight.SetTarget((RectTransform)targetObject.transform, alphaMask);

        EnsureProperLayering();

        Singleton<BackButtonManager>.instance.backButtonEnabled = false;

        return Spotlight;
    }

    public void RemoveSpotlight()
    {
        if (Spotlight != null)
        {
            // The spotlight stays active with its targets cleared, unlike the blocker, which is
            // deactivated.
            Spotlight.ClearTargets();
            Singleton<BackButtonManager>.instance.backButtonEnabled = true;
        }
    }

    #endregion

    #region Big Text

    public EpicElement AddBigText(string text, string textColorHex = null, EpicElement.EndAnimation endAnim = EpicElement.EndAnimation.None, int fontSize = 0, BigTextManager.EpicStyle style = BigTextManager.EpicStyle.Default)
    {
        // White unless a hex string is given; TryParseHtmlString reads values like "#FF0000".
        Color color = Color.white;
        if (textColorHex != null)
            ColorUtility.TryParseHtmlString(textColorHex, out color);

        // The queued element becomes the one that RemoveBigText destroys.
        BigText = SceneSingleton<BigTextManager>.instance.EnqueueText(text, color, style, true, true, 0.1f, endAnim, fontSize);

        EnsureProperLayering();

        return BigText;
    }

    public EpicElement AddBigTextLocalized(string term, string textColorHex = null, EpicElement.EndAnimation endAnim = EpicElement.EndAnimation.None, int fontSize = 0, BigTextManager.EpicStyle style = BigTextManager.EpicStyle.Default)
    {
        string text = LocalizationManager.GetTermTranslation(term);
        // Replace ArabicFixer 'break' codes.
        text = text.Replace("{[BR]}", "\n");
        return AddBigText(text, textColorHex, endAnim, fontSize, style);
    }

    public void RemoveBigText()
    {
        if (BigText != null)
        {
            // Destroyed rather than hidden, because each AddBigText call gets a new element from
            // BigTextManager.
            Destroy(BigText.gameObject);
        }

        BigText = null;
    }

    #endregion

    #region Character Dialog

    public CharacterDialog AddCharacterDialog(bool leftCharacter, GameObject characterParent, Vector3 nudge = default(Vector3))
    {
        CharacterDialog guide;
        // Left and right dialogs are separate instances; each is built on first use and
        // reactivated afterwards.
        if (leftCharacter)
        {
            if (LeftCharacterDialog == null)
            {
                GameObject tmp = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/LeftCharacterDialog"));
                LeftCharacterDialog = tmp.GetComponent<CharacterDialog>();
            }
            else
            {
                LeftCharacterDialog.gameObject.SetActive(true);
            }
            guide = LeftCharacterDialog;
        }
        else
        {
            if (RightCharacterDialog == null)
            {
                GameObject tmp = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/RightCharacterDialog"));
                RightCharacterDialog = tmp.GetComponent<CharacterDialog>();
            }
            else
            {
                RightCharacterDialog.gameObject.SetActive(true);
            }
            guide = RightCharacterDialog;
        }

        guide.ContinueText.enabled = true;
        // The small and large images both reset to the first sprite, so possibleSprites must not
        // be empty.
        guide.CharacterImage.sprite = guide.possibleSprites[0];
        guide.transform.SetParent(characterParent.transform, false);
        // nudge is an offset from the parent's origin; the default value leaves the dialog at the
        // origin.
        guide.transform.localPosition = nudge;

        guide.GetComponent<CanvasGroup>().alpha = 0;
        guide.SetLargeCharacterImage(guide.possibleSprites[0]);

        EnsureProperLayering();

        return guide;
    }

    public CharacterDialog GetActiveCharacterDialog()
    {
        // If both dialogs are active, the left one is returned.
        if (LeftCharacterDialog != null && LeftCharacterDialog.gameObject.activeSelf)
            return LeftCharacterDialog;

        if (RightCharacterDialog != null && RightCharacterDialog.gameObject.activeSelf)
            return RightCharacterDialog;

        return null;
    }

    public void RemoveCharacterDialog()
    {
        if (LeftCharacterDialog != null)
            LeftCharacterDialog.gameObject.SetActive(false);

        if (RightCharacterDialog != null)
            RightCharacterDialog.gameObject.SetActive(false);
    }

    #endregion

    #region Tap Fingers

    public TapFinger[] AddFingers(GameObject fingerParent)
    {
        // The count matters only the first time, when the array is built; later calls reuse the
        // existing fingers.
        int fingers = 2;

        if (Fingers == null)
        {
            Fingers = new TapFinger[fingers];

            for (int i = 0; i < fingers; i++)
            {
                GameObject tmp = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/TapFinger"));
                Fingers[i] = tmp.GetComponent<TapFinger>();
            }
        }

        for (int i = 0; i < Fingers.Length; i++)
        {
            Fingers[i].animationProgress = 0;
            Fingers[i].gameObject.SetActive(true);
            Fingers[i].transform.SetParent(fingerParent.transform, false);
            Fingers[i].GetComponent<CanvasGroup>().alpha = 0;
        }

        EnsureProperLayering();

        return Fingers;
    }

    public void RemoveFingers()
    {
        if (Fingers != null && Fingers.Length > 0)
        {
            for (int i = 0; i < Fingers.Length; i++)
            {
                Fingers[i].gameObject.SetActive(false);
            }
        }
    }

    #endregion

    #region Tap Arrow

    public TapArrow AddTapArrow(GameObject arrowParent, GameObject arrowTarget, Vector3 nudge)
    {
        if (Arrow == null)
        {
            GameObject tmp = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/TapArrow"));
            Arrow = tmp.GetComponent<TapArrow>();
        }
        else
        {
            Arrow.gameObject.SetActive(true);
        }

        // The arrow is first parented to the target so that nudge is measured from the target.
        // Re-parenting with worldPositionStays true then keeps that on-screen spot under
        // arrowParent.
        Arrow.transform.SetParent(arrowTarget.transform, false);
        Arrow.transform.localPosition = nudge;
        Arrow.transform.SetParent(arrowParent.transform, true); // true apparently better in case of scale
        Arrow.GetComponent<CanvasGroup>().alpha = 0;

        EnsureProperLayering();

        return Arrow;
    }

    public void RemoveTapArrow()
    {
        if (Arrow != null)
        {
            Arrow.gameObject.SetActive(false);
        }
    }

    #endregion

    /// <summary>
    /// Uses the active blocker, or failing that the active spotlight, as the reference, and moves
    /// each active helper element just above it in sibling order.
    /// </summary>
    private void EnsureProperLayering()
    {
        // we need to find out who's supposed to be highest, the blocker is trying to fuck that up
        GameObject topGuideElement = null;
        if (Blocker != null && Blocker.gameObject.activeSelf)
            topGuideElement = Blocker.gameObject;
        else if (Spotlight != null && Spotlight.gameObject.activeSelf)
            topGuideElement = Spotlight.gameObject;

        // only worry about how layering works if the top guide element is actually active
        if (topGuideElement != null)
        {
            // Each element set to baseIndex pushes the ones placed before it up by one. The arrow
            // therefore ends highest and the fingers lowest, all above the reference. This only
            // orders elements that share the reference's parent.
            int baseIndex = topGuideElement.gameObject.transform.GetSiblingIndex() + 1;

            if (Arrow && Arrow.gameObject.activeSelf)
            {
                Arrow.gameObject.transform.SetSiblingIndex(baseIndex);
            }

            if (BigText)
            {
                BigText.gameObject.transform.SetSiblingIndex(baseIndex);
            }

            if (LeftCharacterDialog && LeftCharacterDialog.gameObject.activeSelf)
            {
                LeftCharacterDialog.gameObject.transform.SetSiblingIndex(baseIndex);
            }

            if (RightCharacterDialog && RightCharacterDialog.gameObject.activeSelf)
            {
                RightCharacterDialog.gameObject.transform.SetSiblingIndex(baseIndex);
            }

            // Only the first finger is checked, since AddFingers and RemoveFingers always show and
            // hide all fingers together.
            if (Fingers != null && Fingers[0].gameObject.activeSelf)
            {
                for (int i = 0; i < Fingers.Length; i++)
                {
                    Fingers[i].gameObject.transform.SetSiblingIndex(baseIndex);
                }
            }
        }
    }

    #region Guide Helpers

    public bool IsTutorialSkipped()
    {
        // Returns false, so the skip check at the top of each guide's CanGuideStart never blocks.
        return false;
    }

    public void AttachGuideListeners()
    {
        // Each call adds the handlers again; calling it twice makes every event run
        // AttemptOtherGuides twice.
        Singleton<OpponentManager>.instance.OnOpponentChanged += OnOpponentChanged;
        SceneSingleton<BottomMenu>.instance.OnTabChanged += OnTabChanged;
        Singleton<PlayerManager>.instance.OnPlayerLeveledUp += OnPlayerLevelUp;
    }

    public void OnOpponentChanged(Opponent opponent)
    {
        AttemptOtherGuides();
    }

    public void OnTabChanged(BottomMenu.Tab tab)
    {
        AttemptOtherGuides();
    }

    public void OnPlayerLevelUp(IAlliedCombatant combatant)
    {
        AttemptOtherGuides();
    }

    private bool PendingSpecialNotifications()
    {
        // Circuit onboarding UI, or any held prestige item, counts as a pending notification that
        // takes focus.
        if (Singleton<CircuitsManager>.instance.ShouldShowOnboardingUI)
            return true;

        double prestige = Singleton<InventoryManager>.instance.InventoryOfItem("prestige", true);
        if (prestige > 0)
            return true;

        return false;
    }

    /// <summary>
    /// Checks the guides in a fixed priority order and starts only the first whose CanGuideStart
    /// passes. CanGuideStart can have side effects; for example, HireAgainGuide may finish itself
    /// during the check.
    /// </summary>
    public void AttemptOtherGuides()
    {
        // first, don't show if there's a popup stealing focus
        if (PendingSpecialNotifications())
            return;

        // second, don't show any other guides if the tutorial hasn't been seen
        if (!HasGuideFinished())
            return;

        // from here on, guides should follow the slot requirement for the respective guides

        if (Singleton<HireGuide>.instance.CanGuideStart())
        {
            Singleton<HireGuide>.instance.GuideStart();
        }
        else if (Singleton<HireAgainGuide>.instance.CanGuideStart())
        {
            Singleton<HireAgainGuide>.instance.GuideStart();
        }
        else if (Singleton<HireFinalGuide>.instance.CanGuideStart())
        {
            Singleton<HireFinalGuide>.instance.GuideStart();
        }
        else if (Singleton<PrestigeGuide>.instance.CanGuideStart())
        {
            Singleton<PrestigeGuide>.instance.GuideStart();
        }
        else if (Singleton<PassiveSkillsGuide>.instance.CanGuideStart())
        {
            Singleton<PassiveSkillsGuide>.instance.GuideStart();
        }
        else if (Singleton<CircuitsGuide>.instance.CanGuideStart())
        {
            Singleton<CircuitsGuide>.instance.GuideStart();
        }
        else if (Singleton<CircuitsFinalGuide>.instance.CanGuideStart())
        {
            Singleton<CircuitsFinalGuide>.instance.GuideStart();
        }
        else if (Singleton<PerkGuideUpgradeSuperstar>.instance.CanGuideStart())
        {
            Singleton<PerkGuideUpgradeSuperstar>.instance.GuideStart();
        }
        else if (Singleton<PerkGuideUpgradeTeammate>.instance.CanGuideStart())
        {
            Singleton<PerkGuideUpgradeTeammate>.instance.GuideStart();
        }
        else if (Singleton<PostPerkGuide>.instance.CanGuideStart())
        {
            Singleton<PostPerkGuide>.instance.GuideStart();
        }
        else if (Singleton<PostPrestigeGuide>.instance.CanGuideStart())
        {
            Singleton<PostPrestigeGuide>.instance.GuideStart();
        }
        else if (Singleton<JeritronGuide>.instance.CanGuideStart())
        {
            Singleton<JeritronGuide>.instance.GuideStart();
        }
        else if (Singleton<TeammateKnockoutGuide>.instance.CanGuideStart())
        {
            Singleton<TeammateKnockoutGuide>.instance.GuideStart();
        }
        else if (Singleton<BossOnlyGuide>.instance.CanGuideStart())
        {
            Singleton<BossOnlyGuide>.instance.GuideStart();
        }
    }

    public bool PlayerHasAlreadyLevelCappedAFTUEPerk()
    {
        // Returns true when either perk is within one level of its current cap, e.g. level 4 with
        // a cap of 5. A level of 1 or less, or a cap of 0, never counts.
        Perk damagePerk = Singleton<PerkManager>.instance.PerkForIdentifier(PLAYER_DAMAGE_PERK);
        int damageLevel = damagePerk.Level;
        int damageCap = damagePerk.CurrentLevelCap();

        if (damageLevel > 1 && damageCap != 0 && damageLevel >= damageCap - 1)
            return true;

        Perk teamPerk = Singleton<PerkManager>.instance.PerkForIdentifier(TEAMMATE_FTUE_PERK);
        int teamLevel = teamPerk.Level;
        int teamCap = teamPerk.CurrentLevelCap();

        if (teamLevel > 1 && teamCap != 0 && teamLevel >= teamCap - 1)
            return true;

        return false;
    }

    #endregion
}
