/*
 * Shows a survival-ended banner with a restart button when the game is the survival type and the
 * active live event is lost. It is kept hidden while a prestige animation plays. Update polls once
 * per whole second of unscaled time. UpdateState toggles the CanvasGroup and shows a countdown on
 * the button until m_ButtonClickableDelaySec has passed since the banner last appeared. Clicking
 * the button loads and presents the prestige dialog.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;

[RequireComponent(typeof(CanvasGroup))]
public class RestartSurvivalModeUI : MonoBehaviour
{
    [SerializeField]
	private float m_ButtonClickableDelaySec = 2.5f;

	[SerializeField]
	private Button m_RestartButton;

	[SerializeField]
	private Text m_ButtonText;

	private CanvasGroup m_CanvasGroup;

	private bool m_WasActive;

	/// <summary>
	/// Unscaled time truncated to whole seconds, refreshed by Update.
	/// </summary>
	private int m_Time;

	/// <summary>
	/// Value of m_Time when the banner last became active while hidden. The button countdown runs
	/// from this point.
	/// </summary>
	private int m_EnabledTime;

	private static readonly string BUTTON_LOC = "UI/Canvas/SurvivalEndedBanner/Button";

    private bool m_PrestigeAnimationPlaying;

    private int m_lastTime = -1;

    private void Start()
    {
        GameController.instance.OnPrestigeAnimationBegin += OnPrestigeAnimationBegan;
        GameController.instance.OnPrestigeAnimationEnd += OnPrestigeAnimationEnded;
        m_CanvasGroup = base.GetComponent<CanvasGroup>();
        // Forced so the canvas group is set hidden and non-interactive even though flag and
        // m_WasActive both start false.
        UpdateState(true);

        this.m_RestartButton.onClick.AddListener(() =>
        {
            AsyncDialog dialog = GameController.instance.prestigeDialog;
            dialog.OnLoadComplete += delegate(GameObject go)
            {
                go.GetComponent<PrestigeDialog>().Present(false);
            };
            dialog.LoadAndShow("Dialogs/Prestige/Title", false);
        });
    }

    private void OnDestroy()
    {
        GameController.instance.OnPrestigeAnimationBegin -= OnPrestigeAnimationBegan;
        GameController.instance.OnPrestigeAnimationEnd -= OnPrestigeAnimationEnded;
    }

    private void OnPrestigeAnimationBegan()
    {
        m_PrestigeAnimationPlaying = true;
        // Forced so the banner hides at once instead of waiting for the next whole-second tick.
        UpdateState(true);
    }

    private void OnPrestigeAnimationEnded()
    {
        // Only clears the flag. The banner is re-evaluated on the next whole-second tick.
        m_PrestigeAnimationPlaying = false;
    }

	private void Update()
	{
		this.m_Time = (int)Time.unscaledTime;
        if (m_lastTime != m_Time)
		{
            m_lastTime = m_Time;
			this.UpdateState(false);
		}
	}
	
	public void UpdateState(bool force)
	{
		bool flag = false;
		if (CombatManager.instance.InSurvivalGameType(false))
		{
			LiveEvent liveEvent = LiveEventsManager.instance.FindActiveEvent();
			if (liveEvent != null && liveEvent.lostEvent)
			{
				flag = true;
			}
            if (m_PrestigeAnimationPlaying)
            {
                flag = false;
            }
		}
		if (flag != this.m_WasActive || force)
		{
			// The start time is recorded only when leaving the hidden state, so a still-visible
			// banner keeps its countdown. A forced call while hidden also resets it.
			if (!this.m_WasActive)
			{
				this.m_EnabledTime = this.m_Time;
			}
			this.m_WasActive = flag;
			this.SetCanvasActive(this.m_CanvasGroup, flag);
		}
		bool flag2 = this.IsButtonClickable();
		if (this.m_RestartButton.interactable != flag2)
		{
			this.m_RestartButton.interactable = flag2;
		}
		if (!flag2)
		{
			// Rounds the remaining wait up and never shows less than 1. With a delay of 2.5 and 1
			// second elapsed, ceil(1.5) = 2 gives "2...".
			int num = Mathf.Max(Mathf.CeilToInt(this.m_ButtonClickableDelaySec - (float)(this.m_Time - this.m_EnabledTime)), 1);
			this.m_ButtonText.text = num + "...";
		}
		else
		{
			this.m_ButtonText.text = I2.Loc.LocalizationManager.GetTermTranslation(BUTTON_LOC);
		}
	}

	private void SetCanvasActive(CanvasGroup group, bool active)
	{
		group.interactable = active;
		group.blocksRaycasts = active;
		group.alpha = (float)(active ? 1 : 0);
	}

	public void PrestigeAndHealClicked()
	{
		if (!this.IsButtonClickable())
		{
			return;
		}
	}

	private bool IsButtonClickable()
	{
		// With a delay of 2.5, a banner shown at second 10 becomes clickable at second 13, because
		// 12 - 10 = 2 is still below 2.5.
		return (float)(this.m_Time - this.m_EnabledTime) >= this.m_ButtonClickableDelaySec;
	}
}
