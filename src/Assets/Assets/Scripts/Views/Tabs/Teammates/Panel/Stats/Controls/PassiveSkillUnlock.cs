/*
 * Shows how far the owning panel's teammate is toward its next passive skill, as a localized
 * description, a "level / required" label and a bar. Start subscribes to localization, level-up,
 * prestige and skill-unlock events, all of which lead to Refresh, and OnDestroy removes those
 * subscriptions. Refresh hides the object when there is no teammate or no next skill.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;


[RequireComponent(typeof(Image))]
public class PassiveSkillUnlock : MonoBehaviour {
	[SerializeField] private Text _description;
	[SerializeField] private Text _progress;
	private Image _image;
	private AlliedCombatantPanel _owner;
	 [SerializeField] private RectTransform _progressBarTransform;

	private void Awake() {		
		this._image = GetComponent<Image>();
		this._owner = GetComponentInParent<AlliedCombatantPanel>();
	}

	/// <summary>
	/// Subscribing here rather than in OnEnable keeps the handlers active while Refresh has
	/// deactivated this object, so a later event can show it again.
	/// </summary>
	private void Start() {
		I2.Loc.LocalizationManager.OnLocalizeEvent += this.OnSkillLocalize;
        PlayerManager.instance.OnPlayerLeveledUp += this.OnTeammateLeveledUp;
        PlayerManager.instance.OnPrestige += this.OnPrestige;
		TeammateManager.instance.OnTeammateLeveledUp += this.OnTeammateLeveledUp;

		PassiveSkillManager.instance.OnPassiveSkillUnlocked += this.OnPassiveSkillUnlocked;
		this.Refresh();
	}

	private void OnSkillLocalize() {
		if (this._owner.teammate == null) {
			return;
		}
		PassiveSkill ps = this._owner.teammate.NextPassiveSkill();
		if (ps == null) {
			return;
		}
		// Fills the SKILL parameter with the skill description, wrapped in white rich-text color.
		this._description.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("SKILL", string.Format("<color=#ffffffff>{0}</color>", ps.Description(null)));
	}

	private void OnDestroy() {
		I2.Loc.LocalizationManager.OnLocalizeEvent -= this.OnSkillLocalize;
		PlayerManager.instance.OnPlayerLeveledUp -= this.OnTeammateLeveledUp;
		TeammateManager.instance.OnTeammateLeveledUp -= this.OnTeammateLeveledUp;
		PlayerManager.instance.OnPrestige -= this.OnPrestige;
		PassiveSkillManager.instance.OnPassiveSkillUnlocked -= this.OnPassiveSkillUnlocked;
	}

	public void OnPassiveSkillUnlocked(PassiveSkill skill) {
		if (this._owner.teammate == null) {
			return;
		}
		bool isOwnSkill = skill.TeammateId == this._owner.teammate.Identifier;
		if (isOwnSkill) {
			this.Refresh();
		}
	}

	/// <summary>
	/// Also handles player level-ups; in both cases it refreshes only when the leveled combatant is
	/// this panel's teammate.
	/// </summary>
	public void OnTeammateLeveledUp(IAlliedCombatant teammate) {
		bool isOwner = this._owner.teammate == teammate;
		if (isOwner) {
			this.Refresh();
		}
	}

	private void Refresh() {
		IAlliedCombatant teammate = this._owner.teammate;
		bool noTeammate = teammate == null;
		if (noTeammate) {
			this.gameObject.SetActive(false);
		} else {
			PassiveSkill passiveSkill = teammate.NextPassiveSkill();
			bool noSkill = passiveSkill == null;
			if (noSkill) {
				this.gameObject.SetActive(false);
			} else {	
				OnSkillLocalize();
				int levelRequired = passiveSkill.LevelRequired;
				this._progress.text = string.Format("{0} / {1}",StringFormatter.FormatValueString(teammate.Level), StringFormatter.FormatValueString(levelRequired));
				PassiveSkill previousSkill = teammate.MostRecentPassiveSkill();
				// The bar runs from the previous skill's required level, or 0 when there is none,
				// to the next skill's level. At level 15, between skills at 10 and 20, InverseLerp
				// gives 0.5, clamped to the range 0..1.
				float startLevel = (float)((previousSkill == null) ? 0 : previousSkill.LevelRequired);
				float progress = Mathf.InverseLerp(startLevel, (float)levelRequired, (float)teammate.Level);
				// A bar transform, when assigned, is stretched through anchorMax.x; otherwise the
				// Image fill amount is used.
				if (_progressBarTransform != null) {
					_progressBarTransform.anchorMax = new Vector2(progress, _progressBarTransform.anchorMax.y);
				}
				else if (_image != null) {
					_image.fillAmount = progress;
				}
				this.gameObject.SetActive(true);
			}
		}
	}
	/// <summary>
	/// Refreshes only when the prestige reports a reset.
	/// </summary>
	public void OnPrestige(bool reset) {
		if (reset) {
			this.Refresh();
		}
	}
}
