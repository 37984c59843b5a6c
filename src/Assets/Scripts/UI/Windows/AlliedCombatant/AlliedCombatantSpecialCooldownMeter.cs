/*
 * Animates a fill image for a combatant's special. When the special is used, the image starts full
 * and drains linearly to 0 over the special's duration. While cooldown remains, it then refills at
 * half alpha toward 0.98 over the remaining cooldown and snaps to full white at the end.
 * activeTween tracks the single current tween, which is paused while combat is paused and resumed
 * afterwards. ResetAnimation rebuilds the state from the current cooldown numbers when the meter
 * is dirty, when the app resumes and after a time warp.
 */
using System;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class AlliedCombatantSpecialCooldownMeter : MonoBehaviour
{
	private AlliedCombatantPanel owner;

	private Image image;

	/// <summary>
	/// Set by AlliedCombatantSpecialButton when the combatant changes. Clean clears it on the next
	/// Update or OnEnable.
	/// </summary>
	public bool isDirty;

	private Color fullColor = Color.white;

	private Color chargeColor = new Color(1f, 1f, 1f, 0.5f);

	private GoTween activeTween;

	private void Awake()
	{
		owner = GetComponentInParent<AlliedCombatantPanel>();
		image = GetComponent<Image>();
		// Subscribed in Awake, and delegates are called regardless of active state, so these
		// handlers also run while the GameObject is inactive.
		CombatManager singleton = Singleton<CombatManager>.instance;
		singleton.OnPlayerUsedSpecial = (Action<double>)Delegate.Combine(singleton.OnPlayerUsedSpecial, new Action<double>(PlayerSpecialUsed));
		CombatManager singleton2 = Singleton<CombatManager>.instance;
		singleton2.OnTeammateUsedSpecial = (Action<Teammate, double>)Delegate.Combine(singleton2.OnTeammateUsedSpecial, new Action<Teammate, double>(TeammateSpecialUsed));
		CombatManager singleton3 = Singleton<CombatManager>.instance;
		singleton3.OnTimeWarped = (Action<double>)Delegate.Combine(singleton3.OnTimeWarped, new Action<double>(OnTimeWarped));
	}

	private void Update()
	{
		if (isDirty)
		{
			Clean();
		}
		if (activeTween != null && Singleton<CombatManager>.instance.CombatPaused && activeTween.state == GoTweenState.Running)
		{
			activeTween.pause();
		}
		else if (activeTween != null && activeTween.state == GoTweenState.Paused && !Singleton<CombatManager>.instance.CombatPaused)
		{
			activeTween.play();
		}
	}

	private void OnDestroy()
	{
		if (activeTween != null)
		{
			activeTween.destroy();
		}
		activeTween = null;
		CombatManager singleton = Singleton<CombatManager>.instance;
		singleton.OnPlayerUsedSpecial = (Action<double>)Delegate.Remove(singleton.OnPlayerUsedSpecial, new Action<double>(PlayerSpecialUsed));
		CombatManager singleton2 = Singleton<CombatManager>.instance;
		singleton2.OnTeammateUsedSpecial = (Action<Teammate, double>)Delegate.Remove(singleton2.OnTeammateUsedSpecial, new Action<Teammate, double>(TeammateSpecialUsed));
		CombatManager singleton3 = Singleton<CombatManager>.instance;
		singleton3.OnTimeWarped = (Action<double>)Delegate.Remove(singleton3.OnTimeWarped, new Action<double>(OnTimeWarped));
	}

	private void OnEnable()
	{
		if (isDirty)
		{
			Clean();
		}
	}

	private void Clean()
	{
		RefreshIcon();
		ResetAnimation();
		isDirty = false;
	}

	private void RefreshIcon()
	{
		image.sprite = Singleton<SpriteManager>.instance.GetSprite("button-sig_move-icon-" + owner.teammate.GetCombatantType().Identifier);
	}

	private void TeammateSpecialUsed(Teammate teammate, double dmg)
	{
		// Reacts only to the teammate instance this panel shows.
		if (!(owner.teammate != teammate))
		{
			image.fillAmount = 1f;
			SpecialUsed(owner.teammate.SpecialDuration(true, true));
		}
	}

	private void PlayerSpecialUsed(double dmg)
	{
		if (owner.teammate is Player)
		{
			image.fillAmount = 1f;
			SpecialUsed(owner.teammate.SpecialDuration(true, true));
		}
	}

	private void SpecialUsed(double timeRemaining)
	{
		// A duration of zero or less skips the drain and goes straight to charging.
		if (timeRemaining <= 0.0)
		{
			image.fillAmount = 0f;
			SpecialCharging();
			return;
		}
		image.color = fullColor;
		GoTweenConfig goTweenConfig = new GoTweenConfig();
		goTweenConfig.addTweenProperty(new FloatTweenProperty("fillAmount", 0f));
		goTweenConfig.setEaseType(GoEaseType.Linear);
		goTweenConfig.onComplete(delegate
		{
			image.fillAmount = 0f;
			SpecialCharging();
		});
		activeTween = Go.to(image, (float)timeRemaining, goTweenConfig);
		activeTween.autoRemoveOnComplete = true;
	}

	private void SpecialCharging()
	{
		// If the cooldown has already ended, the meter is set full with no tween.
		if (owner.teammate.SpecialCooldownRemaining() <= 0.0)
		{
			image.color = fullColor;
			image.fillAmount = 1f;
			activeTween = null;
			return;
		}
		image.color = chargeColor;
		GoTweenConfig goTweenConfig = new GoTweenConfig();
		goTweenConfig.addTweenProperty(new FloatTweenProperty("fillAmount", 0.98f));
		goTweenConfig.setEaseType(GoEaseType.Linear);
		goTweenConfig.onComplete(delegate
		{
			image.color = fullColor;
			image.fillAmount = 1f;
			activeTween = null;
		});
		activeTween = Go.to(image, (float)owner.teammate.SpecialCooldownRemaining(), goTweenConfig);
		activeTween.autoRemoveOnComplete = true;
	}

	private void ResetAnimation()
	{
		if (!(owner == null) && owner.teammate != null)
		{
			double num = owner.teammate.SpecialCooldownRemaining();
			double num2 = owner.teammate.SpecialDuration(true, true);
			double num3 = owner.teammate.SpecialCooldown(true, true) - num;
			if (activeTween != null)
			{
				activeTween.destroy();
			}
			activeTween = null;
			// With a cooldown of 10, a duration of 4 and 8 remaining, elapsed is 2 < 4. Fill
			// becomes 1 − 2/4 = 0.5 and drains over the remaining 2 s.
			if (num3 < num2)
			{
				image.fillAmount = (float)(1.0 - num3 / num2);
				SpecialUsed(num2 - num3);
			}
			else if (num > 0.0)
			{
				// With 3 remaining, elapsed is 7 ≥ 4. Fill becomes 1 − (3+4)/10 = 0.3, then
				// charges toward 0.98 over 3 s.
				image.fillAmount = (float)(1.0 - (num + num2) / owner.teammate.SpecialCooldown(true, true));
				SpecialCharging();
			}
			else
			{
				image.fillAmount = 1f;
				image.color = fullColor;
			}
		}
	}

	private void OnApplicationPause(bool paused)
	{
		// Unity calls this with false on resume, and the tweens are rebuilt from the current
		// cooldown numbers at that point.
		if (!paused)
		{
			ResetAnimation();
		}
	}

	private void OnTimeWarped(double amount)
	{
		ResetAnimation();
	}
}
