/*
 * Fills the superstar detail panel's text for the teammate held by the enclosing TeammatePanel. It
 * sets the signature move, special effect, type name, bio name and long description, plus damage,
 * hit points and attack speed, each with a preview of its value after the next grade-up. Every
 * path ends in SetText, which runs when the panel's teammate changes, on enable, when that
 * teammate is upgraded, and on any perk level-up or unlock. Awake must find the owner before Start
 * and OnEnable use it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

using System.Collections.Generic;

using I2.Loc;
using IdleEngine;
using IdleEngine.Models;
using IdleEngine.Modules;
using IdleEngine.Helpers;

using PaperPlaneTools;

public class SuperstarDetailText : MonoBehaviour
{
	private const string HIGHLIGHT_COLOR = "FFFFFFFF";
    private const string TYPE_STRING = "<color=#FFFFFFFF>{0}</color>";
    private const string SIGNATURE_MOVE_STRING = "<color=#FFFFFFFF>{0}</color>";
    private const string SIGNATURE_MOVE_TERM_PREFIX = "Config/Teammates/SignatureMove/";
	private const string DESCRIPTION_TERM_PREFIX = "Config/Teammates/LongDescription/";
	private const string MAX_GRADE_TERM = "Dialogs/SuperstarDetail/MaxGrade";
	private TeammatePanel _owner;
	[SerializeField] private Text _typeText;
	[SerializeField] private Text _longDescriptionText;
	[SerializeField] private TextWithIcons _keepCollectingText;
	[SerializeField] private LocalizationParamsManager _bioHeaderLPM;
	[SerializeField] private SuperstarDetailStat sigStat;
	[SerializeField] private SuperstarDetailStat dmgStat;
	[SerializeField] private SuperstarDetailStat hpStat;
	[SerializeField] private SuperstarDetailStat speedStat;

	[SerializeField] private SuperstarDetailStat spEffectStat;

	private void Awake ()
	{
		_owner = GetComponentInParent<TeammatePanel>();
	}

	private void Start ()
	{
		// Start subscribes to the owner's event and OnDestroy removes it, so the subscription
		// survives the panel being disabled.
		_owner.OnTeammateChanged += SetText;
		SetText(_owner.teammate);
		_keepCollectingText.imageOffset = new Vector2(-5, -5);
	}

	private void OnEnable()
	{
		TeammateManager.instance.OnTeammateUpgrade += OnUpgrade;
		PerkManager.instance.OnPerkLeveledUp += OnPerk;
		PerkManager.instance.OnPerkUnlocked += OnPerk;

		// On the first enable, OnEnable runs before Start, when the owner may not have a teammate
		// yet; Start renders in that case.
		if (_owner != null && _owner.teammate != null)
		{
			SetText(_owner.teammate);
		}
	}

	private void OnDisable()
	{
		TeammateManager.instance.OnTeammateUpgrade -= OnUpgrade;
		PerkManager.instance.OnPerkLeveledUp -= OnPerk;
		PerkManager.instance.OnPerkUnlocked -= OnPerk;
	}

	private void OnDestroy()
	{
		_owner.OnTeammateChanged -= SetText;
	}

	private void OnUpgrade(IAlliedCombatant tmt)
	{
		// The check compares references, so upgrades of other teammates are ignored.
		if (tmt == _owner.teammate)
			SetText(_owner.teammate);
	}
	public void OnPerk(Perk perk)
	{
		// Any perk change re-renders, because the perk is never matched against this teammate.
		SetText(_owner.teammate);
	}
	
    public void SetText(IAlliedCombatant combatant)
    {
		// Only Teammate instances can be shown here; any other IAlliedCombatant throws
		// InvalidCastException.
		Teammate tmt = (Teammate)combatant;

        sigStat.SetData("SIGMove", LocalizationManager.GetTermTranslation(SIGNATURE_MOVE_TERM_PREFIX + tmt.Identifier));

		spEffectStat.SetData("SpecialEffect", LocalizationManager.GetTermTranslation(combatant.GetCombatantType().GetShortDescriptionTerm()));

		int lvl = tmt.Level, grd = tmt.Grade, frags = tmt.Fragments;

		// Current stats are read between ApplySpeculative and UnApplySpeculative, and the same
		// level, grade and fragments are passed to both calls.
		List<Teammate> bonds = tmt.ApplySpeculative(lvl, grd, frags);
		double damage = tmt.Damage();
		double health = tmt.TotalHealth ();
		double cooldown = tmt.Cooldown ();
		tmt.UnApplySpeculative(bonds, lvl, grd, frags);
		
		double nextdamage = damage;
		double nexthealth = health;
		double nextcooldown = cooldown;

		// Same test as UpgradeButton.CanUpgrade. For example, grade 2 with 50 fragments and 30
		// needed previews grade 3 with 20 fragments, at the highest teammate level plus the unlock
		// bonus. Otherwise the next values equal the current ones.
		if (tmt.IsUnlocked() && tmt.Grade < ConfigManager.instance.MaxGrade() && tmt.Fragments >= tmt.FragmentsForNextGrade())
		{
			bonds = tmt.ApplySpeculative(TeammateManager.instance.GetHighestLevel() + ConfigManager.instance.TeammateUnlockLevelBonus, grd + 1, frags - tmt.FragmentsForNextGrade());
			nextdamage = tmt.Damage();
			nexthealth = tmt.TotalHealth ();
			nextcooldown = tmt.Cooldown ();
			tmt.UnApplySpeculative(bonds, lvl, grd, frags);
		}

		dmgStat.SetStat("Damage", damage, nextdamage);
        hpStat.SetStat("HitPoints", health, nexthealth);
        speedStat.SetStat("AttackSpeed", cooldown, nextcooldown);

		_typeText.GetComponent<LocalizationParamsManager>().SetParameterValue("TYPE", string.Format(TYPE_STRING, LocalizationManager.GetTermTranslation(tmt.GetCombatantType().GetNameTerm())));
        
		// True only at or above the max grade; only then is the keep-collecting line shown, with
		// icons swapped into its text.
		bool needsGrade = tmt.Grade >= ConfigManager.instance.MaxGrade();
		_keepCollectingText.gameObject.SetActive(needsGrade);
		if (needsGrade)
		{
			SpriteManager.instance.ReplaceTextWithIcons(_keepCollectingText);
		}

		_bioHeaderLPM.SetParameterValue("NAME", LocalizationManager.GetTermTranslation(tmt.GetNameTerm()));
		_longDescriptionText.GetComponent<Localize>().SetTerm(DESCRIPTION_TERM_PREFIX + tmt.Identifier);
    }
}
