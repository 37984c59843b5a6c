/*
 * Fills a scrolling grid with pooled teammate card panels for either the owned or the unowned
 * section, in a selectable sort order, and manages selection and a swap-for-hire mode over those
 * cards. On enable it takes its section from the parent section, registers a pool key, and runs
 * Setup, which reuses, creates or destroys cells to match the filtered sorted list and records
 * that list in teammatesInSection. Panels are bound lazily: each cell's on-screen observer
 * activates and fills its panel when it scrolls into view and hides it when it leaves. The
 * speculative state set in hire mode is read both by those binding callbacks and by
 * RefreshTeammateState, so cards drawn later still show it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

using I2.Loc;

using IdleEngine;
using IdleEngine.Models;
using IdleEngine.Modules;

public class CardCollectionContainer : MonoBehaviour
{
	[SerializeField]
	private Button sortButton = null;

	[SerializeField]
	private TeammatePanel teammatePanelPrefab = null;

	/// <summary>
	/// Teammates in the order their cells appear; selection checks and the before, after, first and
	/// last lookups all read it.
	/// </summary>
	private List<Teammate> teammatesInSection = new List<Teammate>();

	[SerializeField]
	private RectTransform findCardsCard = null;

	private TeammatePanel selectedTeammate;

	private ScrollRect parentScrollRect;

	/// <summary>
	/// Set when this class moves the scroll position itself, so the next scroll callback is not
	/// taken as a user scroll.
	/// </summary>
	private bool ignoreNextScroll;

	private bool swapSelectMode;
	/// <summary>
	/// Non-null only during hire mode, when cards preview each teammate at no lower than the target
	/// slot's minimum level, along with the slot's relative power and index.
	/// </summary>
	private AlliedCombatantPanel.AlliedCombatantState speculativeState = null;

	/// <summary>
	/// Pool key per section, such as "TeammatePanel-TmtCard-owned", so owned and unowned cards
	/// never share pooled instances.
	/// </summary>
	private string reuseKey;
	private const string ReuseKeyBase = "TeammatePanel-TmtCard";

	public enum SortOrder
	{
		AtoZ,
		GradeDesc,
		PowerDesc,
		CombatantType,
		UnlockedShardsLockedCircuit,
	}

	public SortOrder currentSort = SortOrder.GradeDesc;

	public bool ownedSection { get; private set; }

	/// <summary>
	/// Localization term suffixes for the sort button; only the four orders reached by cycling have
	/// an entry.
	/// </summary>
	static Dictionary<SortOrder, string> sortText = new Dictionary<SortOrder, string>
	{
		{ SortOrder.AtoZ, "AZ" },
		{ SortOrder.GradeDesc, "Grade" },
		{ SortOrder.PowerDesc, "Power"},
		{ SortOrder.CombatantType, "Type" },

	};
	/// <summary>
	/// Power per teammate identifier for one sort pass; it is reset in GetSortedTeammates so that
	/// changed stats are recomputed.
	/// </summary>
	static Dictionary<string, double> cachedPower;
	/// <summary>
	/// Rank of each combatant type id for SortByType, with lower ranks listed first.
	/// </summary>
	static Dictionary<string, int> combatantTypeOrder = new Dictionary<string, int>
	{
		{ "brawler", 0 },
		{ "high_flyer", 1 },
		{ "showboat", 2 },
		{ "technician", 3 },
		{ "powerhouse", 4 }
	};

	private void Awake()
	{
		GetComponentInParent<ScrollRect>().onValueChanged.AddListener(Scrolled);
	}

	private void UpdateAllTeammatesToMinLevel()
	{
		// Slot 0's minimum level is the floor, and every teammate in this section below it is
		// levelled up to it.
		var minLevelForSlotZero = CombatManager.instance.MinLevelForSlot(0);

		for (int i = 0; i < teammatesInSection.Count; i++)
		{
			if (teammatesInSection[i].Level < minLevelForSlotZero)
			{
				TeammateManager.instance.LevelUpTeammate(teammatesInSection[i], minLevelForSlotZero, true, false);
			}
		}

		// A forced refresh redraws visible cards at their real levels instead of any speculative
		// preview.
		RefreshTeammateState (true);
	}

	void OnEnable()
	{
		CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;

		// The section must be known before the pool key and Setup, since both depend on it.
		ownedSection = GetComponentInParent<CardCollectionSection> ().IsDisplayingOwnedCards ();

		reuseKey = ReuseKeyBase + (ownedSection ? "-owned" : "-unowned");

		if (!ownedSection)
		{
			sortButton.gameObject.SetActive (false);
		}

		// The key must be registered before Setup asks the pool for containers, and checking first
		// keeps re-enables from registering it twice.
		if (!ReusablePrefabContainer.HasRegisteredPrefab(reuseKey)) {
			ReusablePrefabContainer.RegisterPrefab (reuseKey, teammatePanelPrefab.gameObject);
		}
			
		parentScrollRect = GetComponentInParent<ScrollRect>();

		if (parentScrollRect != null) {
			// A normalized position of 1 is the top of a vertical scroll view, so each enable
			// starts at the top.
			parentScrollRect.verticalNormalizedPosition = 1;
		}

		StartCoroutine (Setup (GetSortedTeammates (currentSort)));
	}

	void OnDisable()
	{
        CombatManager.instance.OnTeammatesChanged -= OnTeammatesChanged;
		EndSelectCardForHireMode (); //we don't want to hang around in this mode in case API calls happen and CardCollectionContainer is disabled, but we're still in this mode
		// Clearing the selection also restores elastic scrolling if a selection had switched it to
		// unrestricted.
		TeammateSelected(null);
    }

    IEnumerator Setup(List<Teammate> teammates)
	{
		// Existing cells are reused in order; if there are none, this is the first build and
		// nothing will be destroyed.
		ReusablePrefabContainer[] containerCells = GetComponentsInChildren <ReusablePrefabContainer>();

		bool firstSetup = containerCells.Length == 0;

		int cellIdx = 0;
		int tmtIdx = 0;

		var owned = ownedSection;

		// While the upgrade guide is running, the teammate it refers to is moved to the front so
		// its card is the first cell. The list is copied first so the caller's list is not
		// reordered.
		if (PerkGuideUpgradeTeammate.instance.HasGuideStarted() && !PerkGuideUpgradeTeammate.instance.HasGuideFinished())
		{
			Teammate kofiKingston = null;
			for (int teammateIndex = 0; teammateIndex < teammates.Count; teammateIndex++)
			{
				Teammate teammate = teammates[teammateIndex];
				if (teammate.Identifier == "kofi_kingston")
				{
					kofiKingston = teammate;
					break;
				}
			}

			if (kofiKingston == null)
			{
				EditorLog.LogError ("Need to locate Kofi Kingston in Superstar listing, but cannot find them");
			}
			else
			{
				teammates = new List<Teammate>(teammates);
				teammates.Remove(kofiKingston);
				teammates.Insert(0, kofiKingston);
			}
		}
			
		List<Teammate> hiredTeammates = CombatManager.instance.GetTeammates ();
		teammatesInSection.Clear();

		// Walks cells and teammates together: each teammate that passes the filters takes the next
		// existing cell or a new pooled one, and cells left over once the teammates run out are
		// destroyed. For example, 10 cells and 7 eligible teammates leaves 3 destroyed, while 5
		// cells and 7 teammates adds 2.
		while( cellIdx < containerCells.Length || tmtIdx < teammates.Count )
		{
			//if the cells remain, but we have no more teammates, destroy them.
			if (tmtIdx >= teammates.Count)
			{
				Destroy (containerCells [cellIdx].gameObject);
				cellIdx++;
				continue;
			}

			//skip tmt if wrong group
			if (teammates[tmtIdx].IsUnlocked() != owned || hiredTeammates.Contains(teammates[tmtIdx]))
			{
				tmtIdx++;
				continue;
			}

			//skip tmt if the assets are not downloaded yet
			if (!owned && !BackendManager.instance.IsAssetDownloaded (teammates [tmtIdx].SpriteName, true)) {
				tmtIdx++;
				continue;
			}

			//if the cell is null, instantitate a new one from the prefab.
			if (cellIdx >= containerCells.Length)
			{
				// New cells come from the pool and are registered with the on-screen detector so
				// their observer callbacks fire.
				ReusablePrefabContainer added = ReusablePrefabContainer.GetContainerForPrefabID(reuseKey);
				added.transform.SetParent (transform, false);
				OnScreenDetector.BecomeObserver (added.transform as RectTransform);
				SetReusableContainerWithTeammate(added, teammates[tmtIdx]);
				teammatesInSection.Add(teammates[tmtIdx]);

				tmtIdx++;
				continue;
			}

			SetReusableContainerWithTeammate(containerCells [cellIdx], teammates [tmtIdx]);
			teammatesInSection.Add(teammates[tmtIdx]);

			// A reused cell already on screen gets no new enter event, so it is entered by hand to
			// rebind its panel to the new teammate.
			if (PanelOnScreen (containerCells [cellIdx].transform as RectTransform)) {
				OnScreenObserver obs = containerCells [cellIdx].gameObject.GetComponent<OnScreenObserver> ();
				obs.EnteredScreen ();
			}

			cellIdx++;
			tmtIdx++;

		}

		//if the "find cards" cell is present, ensure it's the last child in the cell order
		if (findCardsCard != null)
		{
			findCardsCard.SetAsLastSibling ();
		}

		// Destroy takes effect at the end of the frame, so after a rebuild one frame passes before
		// the cells are counted; on the first build nothing was destroyed.
		if (!firstSetup)
			yield return null;

		//update the team count in the CardCollectionSection's header
		int hiredCount = ownedSection ? hiredTeammates.Count : 0;
		// Hired teammates are left out of the grid but added back into the owned count, and the
		// total is the full sorted list.
		int numCards = GetComponentsInChildren<ReusablePrefabContainer> ().Length + hiredCount;

		GetComponentInParent<CardCollectionSection> ().SetHeaderText (numCards, teammates.Count);

		if (ownedSection)
		{
			UpdateAllTeammatesToMinLevel ();
		}
	}

	void SetReusableContainerWithTeammate(ReusablePrefabContainer rContainer, Teammate tmt)
	{
		OnScreenObserver obs = rContainer.gameObject.GetComponent<OnScreenObserver> ();

		if (obs != null) {
			// Handlers are cleared before new ones are added, so a reused cell drops the previous
			// teammate's callbacks.
			obs.OnEnteredScreen = null;
			obs.OnEnteredScreen += () =>
			{
				rContainer.Activate();
				TeammatePanel teammatePanel = rContainer.prefabInstance.GetComponent<TeammatePanel>();
				teammatePanel.location = ownedSection ? AlliedCombatantPanel.Location.HireableGrid : AlliedCombatantPanel.Location.UnhireableGrid;
				teammatePanel.gameObject.SetActive (true);
				// In hire mode the preview level is the higher of the teammate's level and the
				// slot minimum; outside hire mode null is passed.
				teammatePanel.SetTeammate(tmt, speculativeState == null ? null : new AlliedCombatantPanel.AlliedCombatantState(tmt.Grade, Math.Max(tmt.Level, speculativeState.Level), tmt.Fragments, speculativeState.RelativePower, speculativeState.RelativeSlot) );
				teammatePanel.SetSwapSelectionMode(swapSelectMode, true, true);
			};

			obs.OnExitedScreen = null;
			obs.OnExitedScreen += () =>
			{
				TeammatePanel teammatePanel = rContainer.prefabInstance.GetComponent<TeammatePanel>();
				teammatePanel.gameObject.SetActive (false);
				// Off-screen cards are hidden and their container deactivated, so cells out of
				// view do not keep a shown panel.
				rContainer.Deactivate();
			};
		}
	}

	/// <summary>
	/// When started as a coroutine, this runs the action one frame later.
	/// </summary>
	public IEnumerator WaitASec(Action delayedAction) {
		yield return null;
		delayedAction ();

	}

	public bool PanelOnScreen(RectTransform panelRectTrans)
	{
		Vector3[] v = new Vector3[4];
		panelRectTrans.GetWorldCorners(v);
		// World corner 0 is bottom-left and corner 2 is top-right, which gives the card's
		// world-space rectangle for the overlap test against the viewport.
		Rect cellRect = new Rect (v[0].x, v[0].y, v[2].x - v[0].x, v[2].y - v[0].y);

		parentScrollRect.viewport.GetWorldCorners (v);
		Rect visibleRect = new Rect (v [0].x, v [0].y, v [2].x - v [0].x, v [2].y - v [0].y);

		return cellRect.Overlaps (visibleRect);
	}

	#region Teammate Selection and Visual Focus
	public void TeammateSelected(TeammatePanel teammatePanel)
	{
		if (selectedTeammate != null)
		{
			selectedTeammate.Deselected ();
			selectedTeammate = null;
			// Elastic scrolling, which ScrollIntoView turns off, is restored when the selection is
			// cleared or moves to a hired-tab panel.
			if (teammatePanel == null || teammatePanel.location == AlliedCombatantPanel.Location.TeammatesTabHired)
			{
				if (parentScrollRect != null) {
					parentScrollRect.movementType = ScrollRect.MovementType.Elastic;
				}
      }
    }

		// Only cards belonging to this section become selected and are scrolled to; any other
		// panel just clears the current selection.
		if (teammatePanel != null && teammatesInSection.Contains (teammatePanel.teammate as Teammate))
		{
			selectedTeammate = teammatePanel;
			ScrollIntoView (teammatePanel);
		}
	}

	void RefreshTeammateState(bool forceRefresh = false)
	{
		ReusablePrefabContainer[] containerCells = GetComponentsInChildren <ReusablePrefabContainer>();
		for (int i = 0; i < containerCells.Length; i++)
		{
			if ( containerCells[i].prefabInstance != null )
			{
				TeammatePanel containedPanel = containerCells [i].prefabInstance.GetComponent<TeammatePanel>();

				if (containedPanel != null && containedPanel.teammate != null)
				{
					if(forceRefresh)
					{
						// A forced refresh shows the real level with a relative power of 1.
						containedPanel.SetTeammate(containedPanel.teammate, new AlliedCombatantPanel.AlliedCombatantState(containedPanel.teammate.Grade, containedPanel.teammate.Level, (containedPanel.teammate as Teammate).Fragments, 1));
					}
					else
					{
						containedPanel.SetTeammate(	containedPanel.teammate, speculativeState == null ? null : new AlliedCombatantPanel.AlliedCombatantState(containedPanel.teammate.Grade, Math.Max(containedPanel.teammate.Level, speculativeState.Level), (containedPanel.teammate as Teammate).Fragments, speculativeState.RelativePower, speculativeState.RelativeSlot));
					}
				}
			}
		}
	}

	void ScrollIntoView(TeammatePanel teammatePanel)
	{
		if (teammatePanel != null && parentScrollRect != null)
		{
			ScrollRect scrollRect = parentScrollRect;
			RectTransform panelEntranceGlow = teammatePanel.selectedGlow.transform as RectTransform;

			// These are the top and bottom of the viewport and of the card's selection glow, all
			// as world y values.
			float viewportHi = scrollRect.viewport.TransformPoint(new Vector3(0, scrollRect.viewport.rect.yMax)).y;
			float hi = panelEntranceGlow.TransformPoint(new Vector3(0, panelEntranceGlow.rect.yMax)).y;

			float viewportLo = scrollRect.viewport.TransformPoint(new Vector3(0, scrollRect.viewport.rect.yMin)).y;
			float lo = panelEntranceGlow.TransformPoint(new Vector3(0, panelEntranceGlow.rect.yMin)).y;

			// Scrollable distance in world units: the content height minus the viewport height.
			float scrollRange = scrollRect.content.TransformVector(new Vector3(0, (scrollRect.content.rect.height - scrollRect.viewport.rect.height))).y;

			float upper = hi - viewportHi;
			float lower = viewportLo - lo;
			if (upper > 0)
			{
				ignoreNextScroll = true;
				scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
				// The overshoot is turned into a normalized step. For example, a glow 50 units
				// above the viewport top with a range of 500 raises the position by 0.1.
				scrollRect.verticalNormalizedPosition = scrollRect.verticalNormalizedPosition + ( (hi - viewportHi) / scrollRange );
			}
			else if (lower > 0)
			{
				ignoreNextScroll = true;
				scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
				scrollRect.verticalNormalizedPosition = scrollRect.verticalNormalizedPosition - ( (viewportLo - lo) / scrollRange );
			}
		}
	}

	void Scrolled(Vector2 vec)
	{
		// A real scroll drops the selection and the pending swap, while a scroll caused by
		// ScrollIntoView is ignored once.
		if (!ignoreNextScroll)
		{
			if (selectedTeammate != null)
			{
				TeammateSelected (null);
				GetComponentInParent<TeammatesTab> ().CancelSwap ();
				if (parentScrollRect != null) {
					parentScrollRect.movementType = ScrollRect.MovementType.Elastic;
				}
			}
		}
		ignoreNextScroll = false;
	}
	#endregion

	public void SelectCardForHireMode(TeammatePanel slotPanel)
	{
		SetSwapSelectionMode(true);

		// Preview state: grade and fragments are 0, level is the slot's minimum, relative power is
		// the current occupant's or 1 if the slot is empty, and the slot index is kept or -1 if
		// empty.
		speculativeState = new AlliedCombatantPanel.AlliedCombatantState(
			0,
			CombatManager.instance.MinLevelForSlot(slotPanel.slot),
			0,
			(slotPanel.teammate == null) ? 1 : slotPanel.teammate.CalculatePower(),
			(slotPanel.teammate == null) ? -1 : slotPanel.slot);
		RefreshTeammateState(false);
	}

	public void EndSelectCardForHireMode()
	{
		SetSwapSelectionMode(false);

		// Cards are redrawn only if a preview was active, so ending an inactive mode costs
		// nothing.
		if (speculativeState != null)
		{
			speculativeState = null;
			RefreshTeammateState(false);
		}
	}

	void SetSwapSelectionMode(bool enabled)
	{
		swapSelectMode = enabled;
		TeammatePanel[] tmtPanels = GetComponentsInChildren<TeammatePanel>();
		for (int i = 0; i < tmtPanels.Length; i++)
		{
			tmtPanels[i].SetSwapSelectionMode(swapSelectMode, true, true);
		}
	}

	public void CardSelectedForSwap(TeammatePanel teammatePanel)
	{
		EndSelectCardForHireMode ();

		ReusablePrefabContainer reusableContainerForInput = null;
		ReusablePrefabContainer[] containerCells = GetComponentsInChildren <ReusablePrefabContainer>();
		for (int i = 0; i < containerCells.Length; i++)
		{
			// Finds the cell wrapping the chosen panel; if no cell matches, null is passed to the
			// tab.
			if (containerCells [i].prefabInstance == teammatePanel.gameObject)
			{
				reusableContainerForInput = containerCells [i];
			}
		}

		GetComponentInParent<TeammatesTab> ().SetCardForSwap (reusableContainerForInput);
	}

	public void OnTeammatesChanged(IList<Teammate> teammates)
	{
		// The coroutine body runs up to its first yield right away, so teammatesInSection is
		// rebuilt before the level-up below reads it.
		StartCoroutine(Setup(GetSortedTeammates(currentSort)));

		//make sure the newly unlocked teammate gets brought up to the minimum level
		UpdateAllTeammatesToMinLevel();
	}
	#region Sorting

	public void SortButtonClicked()
	{
		var enumValues = Enum.GetValues(typeof(SortOrder));
		int nextOption =  Array.IndexOf(enumValues, currentSort) + 1;
		// The modulo by Length-1 cycles through only the first four orders. From CombatantType
		// (index 3), 4 % 4 = 0 gives AtoZ, so UnlockedShardsLockedCircuit is never chosen here.
		currentSort = (SortOrder)enumValues.GetValue(nextOption % (enumValues.Length-1));
		sortButton.GetComponentInChildren<Text>().GetComponent<Localize>().SetTerm("Panels/Superstars/" + sortText[currentSort] );
		StartCoroutine(Setup(GetSortedTeammates(currentSort)));
	}

	List<Teammate> GetSortedTeammates(SortOrder sortOrder)
	{
		var sortedTeammates = TeammateManager.instance.GetAllTeammates();

		// A fresh cache for each call, so power values reflect current stats.
		cachedPower = new Dictionary<string, double>();
		switch (sortOrder)
		{
			case SortOrder.AtoZ:
				sortedTeammates.Sort ((a,b) => SortByAtoZ(a,b));
				break;			
			case SortOrder.GradeDesc:
				sortedTeammates.Sort ((a,b) => SortByGrade(a,b));
				break;
			case SortOrder.PowerDesc:
				sortedTeammates.Sort ((a,b) => SortByPower(a,b));
				break;
			case SortOrder.CombatantType:
				sortedTeammates.Sort ((a,b) => SortByType(a,b));
				break;
			case SortOrder.UnlockedShardsLockedCircuit:
				sortedTeammates.Sort ((a,b) => SortByUnlockedShardsLockedCircuit(a,b));
				break;			}

		// In survival games, knocked-out teammates move to the end, and the sorted order is kept
		// within each group.
		if (CombatManager.instance.InSurvivalGameType(false))
		{
			List<Teammate> sorted = new List<Teammate>();
			List<Teammate> knockedOut = new List<Teammate>();

			for (int i = 0; i < sortedTeammates.Count; i++)
			{
				Teammate tmt = sortedTeammates[i];

				if (tmt.IsKnockedOut())
				{
					knockedOut.Add(tmt);
				}
				else
				{
					sorted.Add(tmt);
				}
			}

			sorted.AddRange(knockedOut);
			sortedTeammates = sorted;
		}

		return sortedTeammates;
	}

	/// <summary>
	/// Three bands: teammates in the current circuit or outside circuits come first, ordered by
	/// progress toward the next grade. Locked circuit teammates follow, ordered by their minimum
	/// circuit. Non-circuit teammates with an availability term go last, ordered by grade.
	/// </summary>
	private int SortByUnlockedShardsLockedCircuit(Teammate a, Teammate b)
	{
		bool aOwned = !a.CircuitsParticipant() || a.AvailableInPlayersCurrentCircuit();
		bool bOwned = !b.CircuitsParticipant() || b.AvailableInPlayersCurrentCircuit();

		bool aAvail = !a.CircuitsParticipant() && !string.IsNullOrEmpty(a.CircuitAvailabiltyLoc);
		bool bAvail = !b.CircuitsParticipant() && !string.IsNullOrEmpty(b.CircuitAvailabiltyLoc);

		if (aAvail && bAvail)
		{
			return SortByGrade(a, b);
		}
		else if (!aAvail && bAvail)
		{
			return -1;
		}
		else if (aAvail && !bAvail)
		{
			return 1;
		}
		if (aOwned && bOwned)
		{
			// sort by closeness to next star
			// store percentage results in 100ths as ints for comparisons
			int aProgress = (int)(((float) a.Fragments / (float) a.FragmentsForNextGrade()) * 10000);
			int bProgress = (int)(((float) b.Fragments / (float) b.FragmentsForNextGrade()) * 10000);

			// if identical, go back to the grade comparison
			if (aProgress == bProgress)
			{
				return SortByGrade(a, b);
			}
			else
			{
				// sort ints in descending order of progress toward next grade level
				return bProgress - aProgress;
			}
		}
		else if (!aOwned && !bOwned)
		{
			// sort both by min circuit order
			int aMinCircuit = CircuitsManager.instance.GetCircuitForId(a.MinCircuit).CircuitOrder;
			int bMinCircuit = CircuitsManager.instance.GetCircuitForId(b.MinCircuit).CircuitOrder;

			if (aMinCircuit == bMinCircuit)
			{
				return SortByGrade(a, b);
			}
			else
			{
				// Ascending, so earlier circuits are listed first.
				return aMinCircuit - bMinCircuit;
			}
		}
		else if (!aOwned && bOwned)
		{
			return 1;
		}
		else
		{
			return -1;
		}

	}

	public static int SortByAtoZ(Teammate a, Teammate b)
	{
		return LocalizationManager.GetTermTranslation(a.GetNameTerm()).CompareTo(LocalizationManager.GetTermTranslation(b.GetNameTerm()));
	}

	public static int SortByGrade(Teammate a, Teammate b)
	{
		// The effective grade is never below the minimum grade; higher grades come first and ties
		// fall back to power.
		var gradeA = Math.Max(a.MinimumGrade, a.Grade);
		var gradeB = Math.Max(b.MinimumGrade, b.Grade);
		if (gradeA == gradeB)
		{
			return SortByPower(a, b);
		}
		return gradeB.CompareTo(gradeA);
	}

	public static int SortByType(Teammate a, Teammate b)
	{
		// Teammates of the same type fall back to grade; otherwise they are ordered by their
		// combatantTypeOrder rank.
		if(a.CombatantTypeId.Equals(b.CombatantTypeId) )
		{
			return SortByGrade(a, b);
		}

		return combatantTypeOrder[a.CombatantTypeId ].CompareTo(combatantTypeOrder[b.CombatantTypeId]);
	}

	public static int SortByPower(Teammate a, Teammate b)
	{
		//return sorted by power
		if (cachedPower == null) {
			cachedPower = new Dictionary<string, double>();
		}

		double aPower;
		// Power is computed once per identifier in each sort pass, because List.Sort compares each
		// item many times.
		if( !cachedPower.TryGetValue(a.Identifier, out aPower) )
		{
			aPower = cachedPower [a.Identifier] = a.CalculatePower (a.Level, a.Grade, a.Fragments, true, true);
		}

		double bPower;
		if( !cachedPower.TryGetValue(b.Identifier, out bPower) )
		{
			bPower = cachedPower [b.Identifier] = b.CalculatePower (b.Level, b.Grade, b.Fragments, true, true);
		}

		// Equal power falls back to the translated name, so ties are ordered alphabetically.
		if (aPower == bPower)
		{
			return SortByAtoZ(a, b);
		}
		return bPower.CompareTo(aPower);
	}
	#endregion

	public Teammate GetTeammateAfter(int teammateIndex)
	{
		// Wraps past the end: with 5 teammates, index 4 gives index 0.
		return teammatesInSection[(teammateIndex + 1) % teammatesInSection.Count];
	}

	public Teammate GetTeammateBefore(int teammateIndex)
	{
		// Index 0 wraps around to the last teammate.
		if (teammateIndex == 0)
		{
			return GetLastTeammate();
		}
		return teammatesInSection[teammateIndex - 1];
	}

	public Teammate GetFirstTeammate()
	{
		return teammatesInSection[0];
	}

	public Teammate GetLastTeammate()
	{
		return teammatesInSection[teammatesInSection.Count - 1];
	}

	public int IndexOfTeammate(Teammate teammate)
	{
		return teammatesInSection.IndexOf(teammate);
	}

	public int TeammateCount()
	{
		return teammatesInSection.Count;
	}
}
