/*
 * Polls every quarter second for which purchase the panel's combatant offers next. It labels
 * PassiveSkill as a skill unlock and every other value as a level-up.
 */
using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

public class AlliedCombatantPurchaseText : MonoBehaviour
{
	private const string UNLOCK_SKILL = "UNLOCK SKILL:";

	private const string LEVEL_UP = "LEVEL UP:";

	private Text _label;

	private AlliedCombatantPanel owner;

	private IAlliedCombatantExtensions.Buyable buyableState;

	private float _updateDelta;

	private void Awake()
	{
		_label = GetComponent<Text>();
		owner = GetComponentInParent<AlliedCombatantPanel>();
	}

	private void Start()
	{
		UpdateLabel(true);
	}

	private void Update()
	{
		_updateDelta += Time.deltaTime;
		if (_updateDelta > 0.25f)
		{
			UpdateLabel();
			_updateDelta = 0f;
		}
	}

	private void UpdateLabel(bool forceUpdate = false)
	{
		if (!(owner != null))
		{
			return;
		}
		// The text is rewritten only when the result differs from the last poll, or when Start
		// forces it, because buyableState starts at its default value.
		IAlliedCombatantExtensions.Buyable buyable = owner.teammate.NextPurchase();
		if (buyable != buyableState || forceUpdate)
		{
			switch (buyable)
			{
			case IAlliedCombatantExtensions.Buyable.PassiveSkill:
				_label.text = "UNLOCK SKILL:";
				break;
			default:
				_label.text = "LEVEL UP:";
				break;
			}
		}
		buyableState = buyable;
	}
}
