/*
 * Boss countdown panel that is active only while the current opponent is a boss. It slides in from
 * above when a boss appears, then slides out and deactivates when the opponent is not a boss. Each
 * frame shows either the boss-only time or the regular boss time, rounded up. On a change of
 * boss-only mode, it swaps the header term and background sprite and replays the slide-in.
 */
using UnityEngine;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using System;
using UnityEngine.UI;

public class BossTimer : MonoBehaviour
{
    /// <summary>
    /// Seconds for each slide, and also the delay before a slide-in starts.
    /// </summary>
    public const float animationTime = 0.2f;

    [SerializeField]
    private Text _text;

    [SerializeField]
    private Text _headerText;

    [SerializeField]
    private Image _backgroundImage;

    /// <summary>
    /// Resting y recorded in Awake. It is the slide-in target and is restored after a slide-out.
    /// </summary>
    private float _anchoredY;
    /// <summary>
    /// Mode seen on the previous call, used to detect switches. It starts false, so the header and
    /// sprite keep their initial values until boss-only mode first turns on.
    /// </summary>
    private bool _inBossOnlyMode;

    private void Awake()
    {
        _anchoredY = ((RectTransform)transform).anchoredPosition.y;
    }

    private void Start()
    {
        OpponentManager.instance.OnOpponentChanged += OnStateChanged;
        // Sets the first state directly, without animation.
        gameObject.SetActive(OpponentManager.instance.CurrentOpponent.IsBoss);
    }

    private void OnDestroy()
    {
        OpponentManager.instance.OnOpponentChanged -= OnStateChanged;
    }

    private void Update()
    {
        bool bossOnly = UpdateBossOnlyMode(true);
        if (bossOnly)
        {
            // Rounding up keeps 0 from showing while time remains. For example, 12.1 seconds
            // displays as 13.
            _text.text = StringFormatter.TimeStringForSeconds((int)Math.Ceiling(CombatManager.instance.GetBossOnlyTimeRemaining()), false);
        }
        else
        {
            _text.text = StringFormatter.TimeStringForSeconds((int)Math.Ceiling(CombatManager.instance.GetBossTimeRemaining()), false);
        }
    }

    private bool UpdateBossOnlyMode(bool animateChange)
    {
        bool bossOnly = CombatManager.instance.BossOnlyActive();
        if (bossOnly && !_inBossOnlyMode)
        {
            _headerText.GetComponent<Localize>().SetTerm("UI/Canvas/BossOnly");
            _backgroundImage.sprite = SpriteManager.instance.GetSprite("match_container-boss_only_counter");
            if (animateChange)
            {
                AnimateIn();
            }
        }
        else if (!bossOnly && _inBossOnlyMode)
        {
            _headerText.GetComponent<Localize>().SetTerm("UI/Canvas/MainEvent");
            _backgroundImage.sprite = SpriteManager.instance.GetSprite("match_container-boss_counter");
            if (animateChange)
            {
                AnimateIn();
            }
        }
        // Stored after the comparisons above, so each switch changes the header and sprite only
        // once.
        _inBossOnlyMode = bossOnly;
        return _inBossOnlyMode;
    }

    private void AnimateIn()
    {
        RectTransform rectTransform = (RectTransform)base.transform;
        // Moves the panel to an anchored y equal to its own height. The tween below then returns
        // it to _anchoredY after the delay.
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.rect.height);
        Go.to(rectTransform, BossTimer.animationTime, new GoTweenConfig().setDelay(BossTimer.animationTime).anchoredPosition(new Vector2(rectTransform.anchoredPosition.x, this._anchoredY), false));
    }

    private void OnStateChanged(Opponent opp)
    {
		if (opp.IsBoss && !this.gameObject.activeInHierarchy)
		{
			this.gameObject.SetActive(true);
			// Animation is turned off here because AnimateIn runs on the next line.
			this.UpdateBossOnlyMode(false);
			this.AnimateIn();
            return;
		}
		if (!opp.IsBoss && this.gameObject.activeInHierarchy)
		{
			RectTransform rect = (RectTransform)base.transform;
            Go.to(rect, BossTimer.animationTime, new GoTweenConfig().anchoredPosition(new Vector2(rect.anchoredPosition.x, rect.rect.height), false).onComplete((AbstractGoTween tween) => {
				// Restores the resting y before deactivating, so the next slide-in starts from the
				// usual layout.
				rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, this._anchoredY);
				this.gameObject.SetActive(false);
			}));
		}
	}
}
