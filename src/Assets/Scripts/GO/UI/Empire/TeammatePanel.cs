/*
 * Drives a teammate card in the HUD, the hired-slot row, the hireable grid and other grids, along
 * with the buttons and glow nested under it. In the HUD and the hired row, the panel works out
 * Locked, Open or Occupied from stage progress and the combat team list. It redoes this whenever
 * the teammates or the opponent change. Clicks reach the panel through TeammateSelectButton and
 * TeammateSelectForSwapButton, which call Selected, CardSelected or SlotSelected. Those push a
 * back-button action and report to parent tab, deck or collection components. Selection visuals
 * are requested at once but applied in LateUpdate, and the swap button shakes while it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using IdleEngine.Modules;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Managers.Event;

public class TeammatePanel : AlliedCombatantPanel
{
    IAlliedCombatant _teammate;
    AlliedCombatantState _teammateState;
    State _state;

    [SerializeField] TeammateSelectedGlow _glow;
    [SerializeField] Location _location;
    [SerializeField,Range(0,3)] int _slot;

    /// <summary>
    /// Selection visual actually applied; it lags newSelectionState until the next LateUpdate, so
    /// code that reads it in the same frame as SetSelectionUI still sees the old value.
    /// </summary>
    public bool currentSelectionState = false;
    bool newSelectionState = false;

    public override IAlliedCombatant teammate
    {
        get { return _teammate; }
    }

    public override AlliedCombatantState teammateState
    {
        get { return _teammateState; }
    }

    public override State state
    {
        get { return _state; }
    }

    public override Location location
    {
        get { return _location; }
        set { _location = value; }
    }

    public int slot
    {
        get { return _slot; }
    }

    public TeammateSelectedGlow selectedGlow
    {
        get { return _glow; }
    }

    /// <summary>
    /// Set at the end of Start so the first RefreshState does not play the unlock glow in SetState.
    /// </summary>
    bool started = false;

    /// <summary>
    /// Registers this card with GuideManager under a key chosen by location and slot: slot 0 in the
    /// HUD becomes "TeammateCard1" and slot 0 in the hired row becomes "TeammateSlot1". Other
    /// locations register nothing.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (location == Location.HUD)
        {
            switch (_slot) 
            {
                case 0:
                    GuideManager.instance.SetComponentForKey("TeammateCard1", this);
                    break;
                case 1:
                    GuideManager.instance.SetComponentForKey("TeammateCard2", this);
                    break;
                case 2:
                    GuideManager.instance.SetComponentForKey("TeammateCard3", this);
                    break;
                case 3:
                    GuideManager.instance.SetComponentForKey("TeammateCard4", this);
                    break;
            }
        }
        else if (location == Location.TeammatesTabHired) {
            switch (_slot)
            {
                case 0:
                    GuideManager.instance.SetComponentForKey("TeammateSlot1", this);
                    break;
                case 1:
                    GuideManager.instance.SetComponentForKey("TeammateSlot2", this);
                    break;
                case 2:
                    GuideManager.instance.SetComponentForKey("TeammateSlot3", this);
                    break;
                case 3:
                    GuideManager.instance.SetComponentForKey("TeammateSlot4", this);
                    break;
            }
        }
    }

	void Start()
	{
        //  Register for notifications.
        CombatManager.instance.OnTeammatesChanged += (teammates) =>
        {
            RefreshState();
        };
        OpponentManager.instance.OnOpponentChanged += (obj) =>
        {
            RefreshState();
        };

        //  Set state to reflect any changes since entering the scene.
        RefreshState();

        started = true;
	}

    void LateUpdate()
    {
        // Applies at most one selection change per frame, so switching on and off within one frame
        // leaves the UI untouched.
        if (currentSelectionState != newSelectionState)
        {
            RealSetSelectionUI(newSelectionState);
            currentSelectionState = newSelectionState;
        }
    }

    /// <summary>
    /// Only HUD and hired-row panels take their state from the team; grid panels keep whatever
    /// SetTeammate or SetState gave them. Locking is tested before emptiness: with two teammates
    /// and all slots unlocked, slot 1 shows teammates[1] and slot 2 becomes Open.
    /// </summary>
    void RefreshState()
    {
        if (location == Location.HUD || location == Location.TeammatesTabHired)
        {
            List<Teammate> teammates = CombatManager.instance.GetTeammates();
            //  Set locked state, if applicable.
            //  Set open state, if applicable.
            if (ConfigManager.instance.GetMinStageForSlot(slot) > OpponentManager.instance.GetHighestStageReached())
            {
                SetState(State.Locked);
            }
            else if (slot >= teammates.Count)
            {
                SetState(State.Open);
            }
            else
            {
                //  Set occupied state.
                SetTeammate(teammates[slot]);
            }
        }
    }

    /// <summary>
    /// OnTeammateChanged fires only if the combatant reference differs or CustomEquals reports a
    /// different state. Passing null clears both fields but leaves the current state as it was,
    /// since only a non-null teammate forces Occupied.
    /// </summary>
    public void SetTeammate(IAlliedCombatant teammate, AlliedCombatantState teammateState = null)
    {
        bool didChange = _teammate != teammate || !AlliedCombatantState.CustomEquals(teammateState, _teammateState);
        _teammate = teammate;
        _teammateState = teammateState;
        if (OnTeammateChanged != null && didChange)
        {
            OnTeammateChanged(teammate);
        }
        if (teammate != null)
        {
            SetState(State.Occupied);
        }
    }

    public void SetState(State state)
    {
        // OnStateChanged fires only on an actual change of state.
        bool didChange = _state != state;
        // The card glow plays only when a HUD slot goes from Locked to Open after Start has
        // finished.
        if (started && location == Location.HUD && _state == State.Locked && state == State.Open) {
            Color outColor;
            ColorUtility.TryParseHtmlString("#7adb00", out outColor);
            GetComponentInParent<AlliedCombatantGlowEffect>().ShowCardGlow(outColor, 0.5f, 0.1f, 1f, 0.5f);
        }
        _state = state;
        if (OnStateChanged != null && didChange)
        {
            OnStateChanged(state);
        }
    }

    /// <summary>
    /// Acts as a toggle keyed on whether the glow is showing, so a second click deselects and
    /// leaves swap mode. Otherwise the tab is told of the selection first, then the location's
    /// handler pushes the back-button action. For hired slots, SlotSelected still sees
    /// currentSelectionState as false because SetSelectionUI only takes effect in LateUpdate.
    /// </summary>
    public void Selected()
    {
        if (_glow.isActiveAndEnabled)
        {
            DeselectAndExitSwap();
        }
        else
        {
            _glow.gameObject.SetActive(true);
            SetSelectionUI(true);
            GetComponentInParent<TeammatesTab>().TeammateSelected(this);
            if (location == Location.HireableGrid) {
                AudioManager.instance.PlaySound(AudioManager.instance.menuTap, 128, false, false, 1f, true);
                CardSelected();
            }
            else if (location == Location.TeammatesTabHired) {
                AudioManager.instance.PlaySound(AudioManager.instance.menuTap, 128, false, false, 1f, true);
                SlotSelected();
            }
        }
    }

    /// <summary>
    /// Pops the DeselectAndExitSwap action pushed by CardSelected or SlotSelected, so the back
    /// button no longer targets this card.
    /// </summary>
    public void Deselected()
    {
        SetSelectionUI(false);
        _glow.gameObject.SetActive(false);
        BackButtonManager.instance.PopAction(DeselectAndExitSwap);
    }

    /// <summary>
    /// After restoring this card's visuals, clears the tab's selection and cancels any pending
    /// swap.
    /// </summary>
    public void DeselectAndExitSwap()
    {
        Deselected();
        GetComponentInParent<TeammatesTab>().TeammateSelected(null);
        GetComponentInParent<TeammatesTab>().CancelSwap();
    }
    
    void SetSelectionUI(bool enabled)
    {
        //  The UI change is applied in LateUpdate.
        newSelectionState = enabled;
    }

    /// <summary>
    /// A selected card is scaled to 110% and given its own overriding Canvas sorted ten above its
    /// parent's, so it draws over neighbouring cards. The GraphicRaycaster is added alongside so
    /// the nested canvas still receives clicks. Deselecting restores the scale and destroys both
    /// components.
    /// </summary>
    void RealSetSelectionUI(bool enabled)
    {
        if (enabled)
        {
            transform.localScale = new Vector3(1.1f, 1.1f);
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null) {
                canvas = gameObject.AddComponent<Canvas>();
                gameObject.AddComponent<GraphicRaycaster>();
            }
            // Searches from the parent because GetComponentInParent includes this object, which
            // now carries its own Canvas.
            Canvas parentCanvas = transform.parent.GetComponentInParent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingLayerID = parentCanvas.sortingLayerID;
            canvas.sortingOrder = parentCanvas.sortingOrder + 10;
        }
        else
        {
            transform.localScale = new Vector3(1, 1);
            Destroy(GetComponent<GraphicRaycaster>());
            Destroy(GetComponent<Canvas>());
        }
    }

    /// <summary>
    /// Locked slots are left untouched. Entering swap mode disables the hire and select buttons,
    /// and the swap button is enabled only for swappable cards when shake is true. Leaving swap
    /// mode disables the swap button, which stops its shake. Cards passed as not selectable are
    /// dimmed to a quarter alpha while swap mode is on.
    /// </summary>
    public void SetSwapSelectionMode(bool enabled, bool shake = true, bool selectable = true)
    {
        if (state != State.Locked)
        {
            GetComponentInChildren<TeammateHireButton>(true).enabled = !enabled;
            GetComponentInChildren<TeammateSelectButton>(true).enabled = !enabled;
            if (IsSwappable() || !enabled)
            {
                GetComponentInChildren<TeammateSelectForSwapButton>(true).enabled = enabled && shake;
            }
            if (enabled && !selectable)
            {
                // Requires a CanvasGroup on this object.
                CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
                canvasGroup.alpha = 0.25f;
            }
            else
            {
                CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
                canvasGroup.alpha = 1;
            }
        }
    }

    /// <summary>
    /// In the hired row, an occupied slot can swap if its teammate is not knocked out, or in
    /// survival mode while the active event is not lost. An open slot there can swap only if it is
    /// the first open one. In the hireable grid, a card can swap only if it is not hired and, in
    /// survival mode, not knocked out. Any other location returns true.
    /// </summary>
    public bool IsSwappable()
    {
        if (location == Location.TeammatesTabHired)
        {
            if (state == State.Locked)
            {
                return false;
            }
            bool inSurvivalMode = CombatManager.instance.InSurvivalGameType();
            // Becomes true only in survival mode, when the active event is running and flagged as
            // lost.
            bool lostEvent = false;
            if (inSurvivalMode) {
                LiveEvent evt = LiveEventsManager.instance.FindActiveEvent();
                if (LiveEventsManager.instance.InEventAndEventCurrentlyActive(evt) && evt.lostEvent) {
                    lostEvent = true;
                }
            }
            return (state == State.Occupied && (!teammate.IsKnockedOut() || (inSurvivalMode && !lostEvent)))
                || (state == State.Open && IsFirstOpenSlot());
        }
        else if (location == Location.HireableGrid)
        {
            //  Already hired teammates, or knocked out teammates, cannot be swappable.
            return !IsTeammateHired() && (!CombatManager.instance.InSurvivalGameType() || !IsTeammateKnockedOut());
        }
        return true;
    }

    public bool IsTeammateHired()
    {
        // Only Teammate models count; any other IAlliedCombatant yields false here and in
        // IsTeammateKnockedOut.
        Teammate teammate = this.teammate as Teammate;
        return (teammate != null && CombatManager.instance.GetTeammates().Contains(teammate));
    }

    public bool IsTeammateKnockedOut()
    {
        Teammate teammate = this.teammate as Teammate;
        return (teammate != null && teammate.IsKnockedOut());
    }

    /// <summary>
    /// Fails if any lower slot is unlocked and beyond the team count. Example with one teammate and
    /// all slots unlocked: slot 1 passes because slot 0 is filled, but slot 2 fails because slot 1
    /// is unlocked and 1 &gt;= 1.
    /// </summary>
    public bool IsFirstOpenSlot()
    {
        if (state != State.Open) return false;
        int teammateCount = CombatManager.instance.GetTeammates().Count;
        for (int i = 0; i < slot; i++)
        {
            if (ConfigManager.instance.GetMinStageForSlot(i) <= OpponentManager.instance.GetHighestStageReached()
                && i >= teammateCount)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Does nothing while a lost survival event is active. Otherwise it toggles: if the selection
    /// is already applied it deselects. If not, it pushes DeselectAndExitSwap for the back button
    /// and hands this slot to the parent SupportDeckPanel.
    /// </summary>
    public void SlotSelected()
    {
        bool inSurvivalMode = CombatManager.instance.InSurvivalGameType();
        bool lostEvent = false;
        if (inSurvivalMode) {
            LiveEvent evt = LiveEventsManager.instance.FindActiveEvent();
            if (LiveEventsManager.instance.InEventAndEventCurrentlyActive(evt) && evt.lostEvent) {
                lostEvent = true;
            }
        }

        if (!lostEvent) {
            if(currentSelectionState) {
                DeselectAndExitSwap();
            }
            else {
                BackButtonManager.instance.PushAction(DeselectAndExitSwap);
                SetSelectionUI(true);
                GetComponentInParent<SupportDeckPanel>().SlotSelected(this);
            }
        }
    }

    //  Called when the user presses the swap button overlay on the card
    public void CardSelected()
    {
        // Registers the back-button undo before the collection container starts the swap with this
        // card.
        BackButtonManager.instance.PushAction(DeselectAndExitSwap);
        GetComponentInParent<CardCollectionContainer>().CardSelectedForSwap(this);
    }

    public void UseButtonClicked()
    {
        CardSelected();
    }

    public override string CardNameTerm()
    {
        // Requires a teammate to be set; the term is built from its identifier.
        return "Config/Teammates/Name/" + teammate.Identifier;
    }

    public override string CardSubtitleTerm()
    {
        return teammate.GetCombatantType().GetNameTerm();
    }

    public override int CardGrade()
    {
        // Shows the higher of the two grades, so a card never displays below its minimum grade.
        return Mathf.Max( teammate.MinimumGrade, teammate.Grade );
    }

    public override object Model()
    {
        return teammate;
    }
}

/// <summary>
/// Routes a card click: selectable cards go to TeammatePanel.Selected, and cards in the detail
/// dialog open SuperstarDetailDialog for that teammate.
/// </summary>
public class TeammateSelectButton : MonoBehaviour, IPointerClickHandler
{
    AlliedCombatantPanel owner;

    void Awake()
    {
        // Nearest panel above this button, resolved once.
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    private void OnEnable() {
    }

    public void OnPointerClick(PointerEventData data)
    {
        bool inSurvivalMode = CombatManager.instance.InSurvivalGameType();
        bool lostEvent = false;
        if (inSurvivalMode) {
            LiveEvent evt = LiveEventsManager.instance.FindActiveEvent();
            if (LiveEventsManager.instance.InEventAndEventCurrentlyActive(evt) && evt.lostEvent) {
                lostEvent = true;
            }
        }

        // A card counts as selectable if it is an occupied hired slot whose teammate passes the
        // same test as IsSwappable, or any unhireable-grid card. A hireable-grid card also counts
        // while owned cards are displayed and, in survival mode, its teammate is not knocked out
        // and the event is not lost.
        if ((owner.location == AlliedCombatantPanel.Location.TeammatesTabHired
                && owner.state == AlliedCombatantPanel.State.Occupied
                && (!owner.teammate.IsKnockedOut() || (inSurvivalMode && !lostEvent)))
                || owner.location == AlliedCombatantPanel.Location.UnhireableGrid
                    || (owner.location == AlliedCombatantPanel.Location.HireableGrid
                        && GetComponentInParent<CardCollectionSection>().IsDisplayingOwnedCards()
                        && (!inSurvivalMode || (!owner.teammate.IsKnockedOut() && !lostEvent))))
        {
            AudioManager.instance.PlaySound(AudioManager.instance.menuTap, 128, false, false, 1f, true);
            (owner as TeammatePanel).Selected();
        }
        else if (owner.location == AlliedCombatantPanel.Location.TeammateDetailDialog)
        {
            AudioManager.instance.PlaySound(AudioManager.instance.menuTap, 128, false, false, 1f, true);
            GetComponentInParent<SuperstarDetailDialog>().Show((Teammate)owner.teammate);
        }
    }
}

/// <summary>
/// Swap overlay on a card; SetSwapSelectionMode switches it on and off, and each enable starts a
/// fresh shake.
/// </summary>
public class TeammateSelectForSwapButton : MonoBehaviour, IPointerClickHandler
{
    AlliedCombatantPanel owner;

    // Animation
    GoTweenChain chain;

    void Awake()
    {
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    private void OnEnable()
    {
        // setIterations(-1) repeats the chain until OnDisable stops it. Each 0.4-second cycle
        // tilts to -1.25 degrees, swings to +1.25 and returns to 0.
        chain = new GoTweenChain(new GoTweenCollectionConfig().setIterations(-1));
		GoTween tween = new GoTween(transform, 0.1f, new GoTweenConfig().localRotation(new Vector3(0, 0, -1.25f)).setEaseType(GoEaseType.SineOut));
		GoTween tween1 = new GoTween(transform, 0.2f, new GoTweenConfig().localRotation(new Vector3(0, 0, 1.25f)).setEaseType(GoEaseType.SineInOut));
        GoTween tween2 = new GoTween(transform, 0.1f, new GoTweenConfig().localRotation(new Vector3(0, 0, 0)).setEaseType(GoEaseType.SineIn));
        chain.append(tween).append(tween1).append(tween2);
        chain.play();
    }

    private void OnDisable()
    {
        // Rotation is zeroed so a disabled button is not left tilted mid-shake, then the chain is
        // destroyed and dropped.
        if (chain != null)
        {
            chain.complete();
            transform.localEulerAngles = Vector3.zero;
            chain.destroy();
            chain = null;
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        bool inSurvivalMode = CombatManager.instance.InSurvivalGameType();
        bool lostEvent = false;
        if (inSurvivalMode) {
            LiveEvent evt = LiveEventsManager.instance.FindActiveEvent();
            if (LiveEventsManager.instance.InEventAndEventCurrentlyActive(evt) && evt.lostEvent) {
                lostEvent = true;
            }
        }
        
        // Hireable-grid cards apply the survival checks here; hired slots leave them to
        // SlotSelected, which ignores clicks during a lost event.
        if (owner.location == AlliedCombatantPanel.Location.HireableGrid)
        {
            if(!inSurvivalMode || (!owner.teammate.IsKnockedOut() && !lostEvent)) {
                AudioManager.instance.PlaySound(AudioManager.instance.menuTap, 128, false, false, 1f, true);
                (owner as TeammatePanel).CardSelected();
            }
        }
        else if (owner.location == AlliedCombatantPanel.Location.TeammatesTabHired)
        {
            AudioManager.instance.PlaySound(AudioManager.instance.menuTap, 128, false, false, 1f, true);
            (owner as TeammatePanel).SlotSelected();
        }
    }
}

public class TeammateSelectedGlow : MonoBehaviour
{
    void OnEnable()
    {
        // With showUseButton false, the use button is hidden and the compact anchors 0.22 and
        // -0.33 are applied each time the glow is shown.
        bool showUseButton = false;
        GetComponentInChildren<UseTeammateButton>(true).gameObject.SetActive(showUseButton);
        RectTransform buttonParent = (RectTransform)GetComponentInChildren<VerticalLayoutGroup>().transform;
        RectTransform cardGlow = (RectTransform)transform;


        //  Adjust sizes of button parent and card glow to accomodate the (potential) use panel under the card region.
        buttonParent.anchorMax = new Vector2(buttonParent.anchorMax.x, showUseButton ? 0.34f : 0.22f);
        cardGlow.anchorMin = new Vector2(cardGlow.anchorMin.x, showUseButton ? -0.62f : -0.33f);
    }
}
