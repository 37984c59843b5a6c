/*
 * Turns a combatant panel's button into a press-and-hold purchase control that levels the
 * combatant up or unlocks its next passive skill, and plays the floating text, flash, glow and
 * banner that go with each purchase. A press buys once and stores the press time. Each Update then
 * asks BuyDelaysElapsed how many purchases the hold has earned in total and buys the difference,
 * until release, pointer exit or nothing is left to buy. Buy calls LevelUpUIEffect, which is held
 * to one effect per frame by flags that Update clears first. A counter of showing skill and
 * threshold icons decides when FadeOutNewSkill hides the banner.
 */
using System;
using System.Collections;
using System.Linq;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class AlliedCombatantLevelButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    private static readonly Color GOLD = new Color32(255, 217, 7, 255);
	private static readonly Color BLUE = new Color32(46, 235, 243, 255);
    private static readonly Color PURPLE = new Color32(218, 0, 255, 255);

    /// <summary>
    /// Hold timing: the first five gaps shrink from INITIAL_BUY_DELAY toward MINIMUM_BUY_DELAY.
    /// Then up to MINIMUM_BUY_DELAY_COUNT gaps run at the minimum, and each gap after that counts
    /// several purchases.
    /// </summary>
    private const float INITIAL_BUY_DELAY = 0.4f;
    private const float MINIMUM_BUY_DELAY = 0.125f;
    private const int BUY_DELAY_RAMP_DOWN_COUNT = 5;
    private const int MINIMUM_BUY_DELAY_COUNT = 10;

    private const int GROUP_BUY_COUNT = 5;

    [SerializeField]
    private AlliedCombatantPanel owner;
    [SerializeField]
    private Image outerGlow;
    [SerializeField]
    private ImageSheen sheen;
    [SerializeField]
    private Animator levelUpIcon;

    [SerializeField]
    private Image newSkillBlocker;
    [SerializeField]
    private Text newSkillText;

    private Button button;

    /// <summary>
    /// Time of the current press; 0 means no press is held.
    /// </summary>
    private float pointerDownTime = 0f;
    /// <summary>
    /// Purchases the current hold has already accounted for, compared each frame with the total
    /// from BuyDelaysElapsed.
    /// </summary>
    private int buyDelaysElapsed = 0;

    /// <summary>
    /// The single shared level-up label, reused while it is on screen so repeated level-ups refresh
    /// it instead of stacking new ones.
    /// </summary>
    private ClickIcon levelUpClickIcon = null;
    /// <summary>
    /// Number of skill or threshold icons still travelling; the banner fades only when this drops
    /// back to 0.
    /// </summary>
    private int passiveSkillIconsShowing = 0;

    private CanvasGroup newSkillBlockerGroup;
    private CanvasGroup newSkillTextGroup;

    /// <summary>
    /// Set by Buy and cleared at the start of each Update, so LevelUpUIEffect plays at most one
    /// level-up effect per frame.
    /// </summary>
    private bool levelUpThisTick = false;
    private bool skillThisTick = false;

    private void Awake()
    {
        // With no serialized owner, the panel is found among the parents and the component runs
        // only on HUD panels. The Button is fetched only when an owner was serialized, so on this
        // path it stays null.
        if (owner == null)
        {
            owner = GetComponentInParent<AlliedCombatantPanel>();
            // only allow this on HUD panels
            enabled = owner.location == AlliedCombatantPanel.Location.HUD;
        }
        else
        {
            button = GetComponent<Button>();
        }

        if (button != null)
        {
            button.interactable = IsClickable();
        }

        if (newSkillBlocker != null)
        {
            newSkillBlocker.gameObject.SetActive(false);
            newSkillBlockerGroup = newSkillBlocker.GetComponent<CanvasGroup>();
        }
        if (newSkillText != null) {
            newSkillText.gameObject.SetActive(false);
            newSkillTextGroup = newSkillText.GetComponent<CanvasGroup>();
        }
    }

    private void Update()
    {
        // Clearing the flags here opens a fresh frame for effects.
        levelUpThisTick = skillThisTick = false;
        if (pointerDownTime != 0f)
        {
            // BuyDelaysElapsed returns a running total, so only the purchases earned since the
            // last frame are made; once the hold is long, several can happen in one frame.
            int startTicks = buyDelaysElapsed;
            buyDelaysElapsed = BuyDelaysElapsed();
            for (int i = 0; i < buyDelaysElapsed - startTicks; ++i)
            {
                var buyable = CanBuy();
                // Running out of things to buy ends the hold as if the pointer were released.
                if (buyable == IAlliedCombatantExtensions.Buyable.Nothing)
                {
                    OnPointerUp(null);
                    break;
                }
                if (pointerDownTime == 0f)
                {
                    break;
                }

                // The next skill is read fresh on each step because a purchase may have changed
                // it.
                var skill = owner.teammate.NextPassiveSkill();
                Buy(buyable, ref skill);
            }
        }

        bool clickable = IsClickable();
        if (button != null)
        {
            button.interactable = clickable;
        }
        if (levelUpIcon != null)
        {
            bool isLevelUpIconOldActiveSelf = levelUpIcon.gameObject.activeSelf;
            // The level-up icon is shown only while a purchase is possible and no guide spotlight
            // is active.
            levelUpIcon.gameObject.SetActive(clickable && (Singleton<GuideManager>.instance.Spotlight == null || !Singleton<GuideManager>.instance.Spotlight.gameObject.activeInHierarchy));
            // When the icon has just been switched on, its current state restarts at the phase
            // given by Time.time modulo the clip length, so icons switched on at different moments
            // run in step.
            if (!isLevelUpIconOldActiveSelf && clickable && !Singleton<CombatManager>.instance.CombatPaused)
            {
                AnimatorStateInfo animatorStateInfo = levelUpIcon.GetCurrentAnimatorStateInfo(0);
                levelUpIcon.Play(animatorStateInfo.fullPathHash, -1, Time.time % animatorStateInfo.length / animatorStateInfo.length);
            }
        }
    }

    private int BuyDelaysElapsed()
    {
        // Counts the purchases the hold has earned, including the one made on press. Example: the
        // first five gaps are 0.4, 0.345, 0.29, 0.235 and 0.18 seconds, together 1.45; a 0.5
        // second hold passes only the first and returns 2.
        int result = 1;

        float timeElapsed = Time.time - pointerDownTime;
        for (int i = 0; i < BUY_DELAY_RAMP_DOWN_COUNT; ++i)
        {
            float currentBuyDelay = Mathf.Lerp(AlliedCombatantLevelButton.INITIAL_BUY_DELAY, AlliedCombatantLevelButton.MINIMUM_BUY_DELAY, (float)i / (float)BUY_DELAY_RAMP_DOWN_COUNT);
            timeElapsed -= currentBuyDelay;
            if (timeElapsed <= 0)
            { return result; }
            ++result;
        }
        // After the ramp, the remaining time is split into minimum-delay steps. Example: a 3
        // second hold leaves 1.55 seconds, which is 12 steps of 0.125.
        int minDelayCount = Mathf.FloorToInt(timeElapsed / AlliedCombatantLevelButton.MINIMUM_BUY_DELAY);
        // Up to ten steps add one purchase each; a 2 second hold leaves 0.55 seconds, which is 4
        // steps, and returns 6 + 4 = 10.
        if (minDelayCount <= AlliedCombatantLevelButton.MINIMUM_BUY_DELAY_COUNT)
        {
            result += minDelayCount;
            return result;
        }
        // Beyond ten, each extra step adds BUY_DELAY_RAMP_DOWN_COUNT purchases, so the 3 second
        // hold gives 6 + 10 + 2 × 5 = 26.
        result += AlliedCombatantLevelButton.MINIMUM_BUY_DELAY_COUNT;
        int groupBuyCount = minDelayCount - AlliedCombatantLevelButton.MINIMUM_BUY_DELAY_COUNT;
        result += groupBuyCount * BUY_DELAY_RAMP_DOWN_COUNT;

        return result;
    }

    private IAlliedCombatantExtensions.Buyable CanBuy()
    {
        IAlliedCombatant compare = owner.teammate;
        return compare.CanBuy();
    }

    private void Buy(IAlliedCombatantExtensions.Buyable buyable, ref PassiveSkill passiveSkill)
    {
        // Power is measured before the purchase so the level-up text can show the gain.
        double oldPower = owner.teammate.CalculatePower();
        switch (buyable)
        {
            case IAlliedCombatantExtensions.Buyable.PassiveSkill:
                Singleton<PassiveSkillManager>.instance.UnlockPassiveSkill(passiveSkill);
                // The caller's skill reference moves on to the new next skill.
                passiveSkill = owner.teammate.NextPassiveSkill();
                LevelUpUIEffect(true, false);
                skillThisTick = true;
                break;
            case IAlliedCombatantExtensions.Buyable.Level:
                owner.teammate.LevelUp();
                Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.levelUp, 128, false, false, 1f, true);

                // If the display threshold for the new level starts exactly at that level, this
                // level-up crossed a threshold and shows the threshold text instead of the power
                // gain.
                double thresholdLevel = owner.teammate is Teammate ? Singleton<ConfigManager>.instance.CurrentDamageDisplayThreshold(owner.teammate.Level).Key : Singleton<ConfigManager>.instance.CurrentPlayerDamageDisplayThreshold(owner.teammate.Level).Key;
                
                // The effect runs before the flag is set, so the first level-up in a frame shows
                // its effect and later ones in the same frame are skipped.
                LevelUpUIEffect(false, thresholdLevel == owner.teammate.Level, owner.teammate.CalculatePower()- oldPower);
                levelUpThisTick = true;
                break;
            default:
                Debug.LogError("Cannot buy " + buyable);
                break;
        }
    }

    private void LevelUpUIEffect(bool passiveSkill, bool damageThreshold, double amount = 0)
    {
        // Each missing dependency throws with the object's transform path, which identifies the
        // failing panel.
        if (owner == null)
        { throw new NullReferenceException("owner of " + transform.GetPath()); }

        if (owner.location != AlliedCombatantPanel.Location.HUD)
        {
            return;
        }

		// After any level-up effect in this frame nothing more is shown; after a skill effect,
		// only further skill effects are skipped.
		if((passiveSkill && skillThisTick) || levelUpThisTick) { return; }

        AlliedCombatantImage teammateImage = GetComponentInParent<AlliedCombatantImage>();
        if (teammateImage == null)
        { throw new NullReferenceException("AlliedCombatantImage in parent of " + transform.GetPath()); }

        teammateImage.Flash();

        RectTransform rectTransform = transform as RectTransform;
        // Positions are in this button's local space: the text starts 1.33 button heights up and
        // rises one height for a skill or threshold, or 0.55 heights for a plain level-up.
        Vector3 startPos = new Vector3(0, rectTransform.rect.size.y * 1.33f);
        Vector3 endPos;
        Color color = Color.white;
        string text;
        if (passiveSkill)
        {
            endPos = startPos + (rectTransform.rect.size.y) * 1f * Vector3.up;
            text = LocalizationManager.GetTermTranslation("UI/Canvas/NewSkill");
            color = PURPLE;
        }
        else if (damageThreshold)
        {
            endPos = startPos + (rectTransform.rect.size.y) * 1f * Vector3.up;
            if (owner.teammate is Player)
            { text = LocalizationManager.GetTermTranslation("UI/Canvas/TapDamageUp"); }
            else
            { text = LocalizationManager.GetTermTranslation("UI/Canvas/DPSUp"); }
            color = BLUE;
        }
        else
        {
            endPos = startPos + (rectTransform.rect.size.y) * 0.55f * Vector3.up;
            // A plain level-up shows the power gain in short format next to the power sprite.
            text = Singleton<InventoryManager>.instance.FormatValueStringShort(amount);
        }

        if (SpriteManager.instance == null)
        { throw new NullReferenceException("SpriteManager.instance from " + transform.GetPath()); }
        if (GameController.instance == null)
        { throw new NullReferenceException("GameController.instance from " + transform.GetPath()); }
        if (GameController.instance.hudCanvas == null)
        { throw new NullReferenceException("GameController.instance.hudCanvas from " + transform.GetPath()); }

        // Skill and threshold texts use size 32 with no sprite, and plain gains use size 36 with
        // the power sprite; all last 1.5 seconds.
        ClickIcon click = ClickIcon.CreateAtPosition(
            transform.TransformPoint(startPos),
            transform.TransformPoint(endPos),
            text,
            (passiveSkill || damageThreshold) ? null : SpriteManager.instance.powerSprite,
            GameController.instance.hudCanvas.transform,
            !(passiveSkill || damageThreshold),
            fontSize: (passiveSkill || damageThreshold) ? 32 : 36,
            duration: 1.5f,
            startStrong: 1f,
            endStrong: 1f,
            fadeStrong: 1f,
            color1: color,
            color2: Color.white,
            color3: Color.white
        );
        if (click == null)
        { throw new NullReferenceException("click from " + transform.GetPath()); }

        // A threshold shows the banner at full opacity, with the floored threshold value put into
        // the {[AMOUNT]} placeholder.
        if (damageThreshold)
        {
            ++passiveSkillIconsShowing;
            if (newSkillBlockerGroup == null)
            { throw new NullReferenceException("newSkillBlockerGroup of " + transform.GetPath()); }
            newSkillBlockerGroup.alpha = 1f;
            if (newSkillBlocker == null)
            { throw new NullReferenceException("newSkillBlocker of " + transform.GetPath()); }

            newSkillBlocker.gameObject.SetActive(true);
            if (newSkillTextGroup == null)
            { throw new NullReferenceException("newSkillTextGroup of " + transform.GetPath()); }
            newSkillTextGroup.alpha = 1f;
            if (newSkillText == null)
            { throw new NullReferenceException("newSkillText of " + transform.GetPath()); }

            newSkillText.gameObject.SetActive(true);
            if (owner.teammate == null)
            { throw new NullReferenceException("owner.teammate of " + transform.GetPath()); }

            string descriptionText;
            double damageThresholdAchieved;
            if (owner.teammate is Teammate)
            {
                damageThresholdAchieved = Singleton<ConfigManager>.instance.CurrentDamageDisplayThreshold(owner.teammate.Level).Value;
                descriptionText = LocalizationManager.GetTermTranslation("Panels/Wrestler/DPSUp");
            }
            else
            {
                damageThresholdAchieved = Singleton<ConfigManager>.instance.CurrentPlayerDamageDisplayThreshold(owner.teammate.Level).Value;
                descriptionText = LocalizationManager.GetTermTranslation("Panels/Wrestler/TapDamageUp");
            }
            damageThresholdAchieved = Math.Floor(damageThresholdAchieved);
            descriptionText = descriptionText.Replace("{[AMOUNT]}", StringFormatter.FormatValueString(damageThresholdAchieved));
            newSkillText.text = descriptionText;

            // When this icon arrives the counter drops, and the banner starts fading only if no
            // other icon is still showing.
            click.OnIconDestinationReached += () =>
            {
                --passiveSkillIconsShowing;
                if (passiveSkillIconsShowing == 0)
                {
                    StartCoroutine(FadeOutNewSkill());
                }
            };
        }
        // A skill shows the same banner with the description of the skill just unlocked.
        if (passiveSkill)
        {
            ++passiveSkillIconsShowing;
            if (newSkillBlockerGroup == null)
            { throw new NullReferenceException("newSkillBlockerGroup of " + transform.GetPath()); }
            newSkillBlockerGroup.alpha = 1f;
            if (newSkillBlocker == null)
            { throw new NullReferenceException("newSkillBlocker of " + transform.GetPath()); }

            newSkillBlocker.gameObject.SetActive(true);
            if (newSkillTextGroup == null)
            { throw new NullReferenceException("newSkillTextGroup of " + transform.GetPath()); }
            newSkillTextGroup.alpha = 1f;
            if (newSkillText == null)
            { throw new NullReferenceException("newSkillText of " + transform.GetPath()); }

            newSkillText.gameObject.SetActive(true);
            if (owner.teammate == null)
            { throw new NullReferenceException("owner.teammate of " + transform.GetPath()); }

            if (owner.teammate.MostRecentPassiveSkill() == null)
            { throw new NullReferenceException("owner.teammate.MostRecentPassiveSkill() of " + transform.GetPath()); }
            newSkillText.text = owner.teammate.MostRecentPassiveSkill().Description();
            click.OnIconDestinationReached += () =>
            {
                --passiveSkillIconsShowing;
                if (passiveSkillIconsShowing == 0)
                {
                    StartCoroutine(FadeOutNewSkill());
                }
            };
        }

        if (!passiveSkill && !damageThreshold)
        {
            // spawn a level up click too
            if (levelUpClickIcon == null)
            {
                if (GameController.instance.rootCanvas == null)
                { throw new NullReferenceException("GameController.instance.rootCanvas from " + transform.GetPath()); }

                var upOffset = 36f * Vector3.up;
                levelUpClickIcon = ClickIcon.CreateAtPosition(
                    transform.TransformPoint(startPos + upOffset),
                    transform.TransformPoint(endPos + upOffset),
                    LocalizationManager.GetTermTranslation("UI/Canvas/LevelUp"),
                    null,
                    GameController.instance.rootCanvas.transform,
                    false,
                    fontSize: 32, 
                    duration: 1.5f,
                    startStrong: 1f,
                    endStrong: 1f,
                    fadeStrong: 1f,
                    color1: GOLD,
                    color2: GOLD,
                    color3: GOLD
                );
                levelUpClickIcon.OnIconDestinationReached += () =>
                {
                    // Clearing the field on arrival lets the next level-up create a new label.
                    levelUpClickIcon = null;
                };
            }
            else
            {
                levelUpClickIcon.RefreshFadeOutTime();
            }
        }

        AlliedCombatantGlowEffect glow = GetComponentInParent<AlliedCombatantGlowEffect>();
        if (glow == null)
        { throw new NullReferenceException("GetComponentInParent<AlliedCombatantGlowEffect>() of " + transform.GetPath()); }

        // The card glow is purple for a skill and gold otherwise.
        glow.ShowCardGlow(passiveSkill ? PURPLE : GOLD, AlliedCombatantLevelButton.MINIMUM_BUY_DELAY, 0.1f, 1f, 0.5f);
    }

    private bool IsClickable()
    {
        return CanBuy() != IAlliedCombatantExtensions.Buyable.Nothing;
    }

    private IEnumerator FadeOutNewSkill()
    {
        // Fades the banner from full to zero over 0.5 seconds; 0.125 seconds in, InverseLerp from
        // end to start gives 0.75.
        var startTime = Time.time;
        var endTime = Time.time + 0.5f;

        while(Time.time < endTime)
        {
            // A new skill or threshold icon during the fade stops it, leaving the banner to that
            // icon's own fade.
            if(passiveSkillIconsShowing > 0)
            {
                yield break;
            }

            var val = Mathf.InverseLerp(endTime, startTime, Time.time); 
            newSkillBlockerGroup.alpha = val;
            newSkillTextGroup.alpha = val;

            yield return null;
        }

        // Only a completed fade hides the banner and its text.
        newSkillBlocker.gameObject.SetActive(false);
        newSkillText.gameObject.SetActive(false);
        yield break;
    }

    #region IPointerHandler implemenation

    public void OnPointerDown(PointerEventData data)
    {
		// Every press counts as a player attack and a tap, whether or not anything can be bought.
		Singleton<CombatManager>.instance.PlayerAttack();

        Singleton<AchievementManager>.instance.UpdateRecord("num_taps", 1);

        if (!IsClickable())
        {
            return;
        }

        PassiveSkill skill = owner.teammate.NextPassiveSkill();
        var buyable = CanBuy();
        if (buyable == IAlliedCombatantExtensions.Buyable.Nothing)
        {
            return;
        }

        // Storing the press time starts the hold. buyDelaysElapsed is set to 1 for this first
        // purchase, which BuyDelaysElapsed also counts, so Update makes no second purchase until
        // 0.4 seconds pass.
        pointerDownTime = Time.time;
        Buy(buyable, ref skill);
        buyDelaysElapsed = 1;
    }

    public void OnPointerUp(PointerEventData data)
    {
        pointerDownTime = 0f;
    }

    public void OnPointerExit (PointerEventData data)
	{
        // Dragging the pointer off the button ends the hold the same way a release does.
        OnPointerUp(data);
    }

    #endregion
}
