/*
 * Switches a teammate card's button between an Info look and an Upgrade look with a sheen, and
 * opens the superstar detail dialog on click. Awake caches the owning TeammatePanel and child
 * components, Start subscribes to teammate, upgrade, fragment and perk events and paints once, and
 * OnDestroy removes the same handlers. Every event leads to RefreshText, which shows Upgrade when
 * the grade can go up or a perk can be leveled. Closing the dialog unhooks the close handler and
 * reselects the owning card.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;

[RequireComponent(typeof(Button))]
public class InfoButton : MonoBehaviour
{
	[SerializeField] private ButtonStyle _infoStyle;
	[SerializeField] private ButtonStyle _upgradeStyle;

	private TeammatePanel _owner;
	private I2.Loc.Localize _text;
	private ImageSheen _sheen;
	private StandardButton _button;

	void Awake()
	{
		_owner = GetComponentInParent<TeammatePanel>();
		_text = GetComponentInChildren<I2.Loc.Localize>();
		_sheen = GetComponentInChildren<ImageSheen>();
		_button = GetComponentInChildren<StandardButton>();
	}

	// Use this for initialization
	void Start()
	{
		_owner.OnTeammateChanged += OnTeammateChanged;
		TeammateManager.instance.OnTeammateUpgrade += OnTeammateUpgrade;
		TeammateManager.instance.OnTeammateAddedFragments += OnTeammateAddFragments;
		PerkManager.instance.OnPerkLeveledUp += OnPerkLeveledUp;

		RefreshText();
	}

	void OnDestroy()
	{
		_owner.OnTeammateChanged -= OnTeammateChanged;
		TeammateManager.instance.OnTeammateUpgrade -= OnTeammateUpgrade;
		TeammateManager.instance.OnTeammateAddedFragments -= OnTeammateAddFragments;
		PerkManager.instance.OnPerkLeveledUp -= OnPerkLeveledUp;
	}

	public void OnPerkLeveledUp(Perk perk)
	{
		RefreshText();
	}

	/// <summary>
	/// A null teammate leaves the button's last look in place.
	/// </summary>
	public void OnTeammateChanged(IAlliedCombatant teammate)
	{
		if (teammate != null)
			RefreshText();
	}

	public void OnTeammateUpgrade(IAlliedCombatant teammate)
	{
		if (_owner.teammate == teammate)
			RefreshText();
	}

	public void OnTeammateAddFragments(IAlliedCombatant teammate, int count)
	{
		if (_owner.teammate == teammate)
			RefreshText();
	}

	/// <summary>
	/// Clears the tab's selection first, then loads the dialog asynchronously under the teammate's
	/// name term. The dialog is shown and hooked for closing only once loading completes.
	/// </summary>
	public void OnClick()
	{
		var teammatesTab = _owner.GetComponentInParent<TeammatesTab>();
		teammatesTab.TeammateSelected(null);

		var detailAsyncDlg = GameController.instance.superstarDetailDialog;

		detailAsyncDlg.OnLoadComplete += (content) => 
		{
			var detailDlg = content.GetComponent<SuperstarDetailDialog>();
			detailDlg.OnSuperstarDetailClose += SuperstarDetailClosed;
			detailDlg.Show((Teammate)_owner.teammate);
		};
		detailAsyncDlg.LoadAndShow(_owner.teammate.GetNameTerm());
	}

	public void SuperstarDetailClosed()
	{
		var detailAsyncDlg = GameController.instance.superstarDetailDialog;

		// Unhooks from the dialog so a later close doesn't call back here. The card is reselected
		// only if it is still active in the hierarchy.
		if (detailAsyncDlg.gameObject != null)
		{
			var detailDlg = detailAsyncDlg.gameObject.GetComponent<SuperstarDetailDialog>();
			detailDlg.OnSuperstarDetailClose -= SuperstarDetailClosed;
		}

		if (_owner.gameObject.activeInHierarchy)
			_owner.Selected();
	}

	private void RefreshText()
	{
		Teammate teammate = (Teammate)_owner.teammate;

		if (teammate != null)
		{
			// A grade upgrade needs enough fragments and a grade below the configured maximum.
			// Despite its name, the flag ends up meaning that any upgrade is available.
			bool hasEnoughFragments = teammate.Fragments >= teammate.FragmentsForNextGrade() &&
										teammate.Grade < ConfigManager.instance.MaxGrade();
			
			if (!hasEnoughFragments)
			{
				// Falls back to perks. A teammate perk qualifies when it is unlocked, below its
				// MaxLevel (0 means no maximum), below its current level cap and affordable from
				// the perk_point inventory. The first perk that qualifies ends the search.
				var perks = PerkManager.instance.GetPerksByCategory(Perk.PerkCategory.Teammate, teammate.Identifier);
				var perkPoints = InventoryManager.instance.InventoryOfItem("perk_point");

				for (int c = 0; c < perks.Count; ++c)
				{
					var perk = perks[c];
		
					if (perk.IsUnlocked() &&
						(perk.MaxLevel == 0 || perk.Level < perk.MaxLevel))
					{
						if (perkPoints >= perks[c].LevelUpgradeCost() && perk.Level < perk.CurrentLevelCap())
						{
							hasEnoughFragments = true;
							break;
						}
					}
				}
			}
			

			if (hasEnoughFragments)
			{
				_text.SetTerm("UI/Card/AlliedCombatant/Upgrade");
				_sheen.enabled = true;
				_button.SetButtonStyle(_upgradeStyle);
			}
			else
			{
				_text.SetTerm("UI/Card/AlliedCombatant/Info");
				_sheen.enabled = false;
				_button.SetButtonStyle(_infoStyle);
			}
		}
	}
}
