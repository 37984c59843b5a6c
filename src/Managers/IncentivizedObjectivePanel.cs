/*
 * Shows one incentivized objective as a card with a header, description, progress, an action
 * button and an optional countdown to the template's end date. SetObjective swaps the record
 * listeners and redraws through UpdateObjective. UpdateObjective also runs on enable, on asset
 * bundle load, and whenever the matching record changes. Update refreshes only the countdown, once
 * per whole second of unscaled time, and only for templates that have an end date. The button
 * either claims a completed objective's reward or nudges the player toward the task, and tags an
 * analytics event in both cases.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using IdleEngine.Models;
using IdleEngine.Helpers;
using I2.Loc;
using System.Collections.Generic;
using IdleEngine.Modules;
using System;

public class IncentivizedObjectivePanel : MonoBehaviour
{
    [SerializeField]
    private Image background;
    [SerializeField]
    private TextWithIcons nameLabel;
    [SerializeField]
    private TextWithIcons descriptionLabel;
    [SerializeField]
    private Text progressLabel;
    [SerializeField]
    private GameObject timerContainer;
    [SerializeField]
    private Text timerLabel;
    [SerializeField]
    private Image timerBackground;
    [SerializeField]
    private Button actionButton;


    [SerializeField]
    private Sprite timerBackgroundBlue;
    [SerializeField]
    private Sprite timerBackgroundRed;

    /// <summary>
    /// Sent as the "Screen" value in analytics; EventsPanel sets it to "Events".
    /// </summary>
    public string trackingTag = "Unknown";

    public Objective objective;
    /// <summary>
    /// Set by casting the objective's template, and stays null when the template is of another
    /// type.
    /// </summary>
    public IncentivizedObjectiveTemplate template;

    int lastTime;
    int newTime;
    /// <summary>
    /// 2 * 24 * 60 * 60 = 172800 seconds; the countdown is shown only when less than this remains.
    /// </summary>
    const double HIDE_TIMER_INTERVAL = 2 * 24 * 60 * 60; // 2 days

    #region Unity flow

    void Start()
    {
        // Removed in OnDestroy together with the record listener.
        BackendManager.instance.OnAssetBundleLoaded += OnAssetBundleLoaded;
    }
		
    void OnEnable()
    {
        UpdateObjective();
    }

    public void OnAssetBundleLoaded(string bundle)
    {
        UpdateObjective();
    }

    void OnDestroy()
    {
        BackendManager.instance.OnAssetBundleLoaded -= OnAssetBundleLoaded;
        ClearObjectiveProgressListeners();
    }

    void Update()
    {
        if(template != null && template.endDate != null)
        {
            newTime = (int)Time.unscaledTime;
            if(newTime != lastTime)
            {
                double timeLeft = (template.endDate.Value - BackendManager.instance.GetTime(false)).TotalSeconds;
                UpdateTimeRemaining(timeLeft);
                lastTime = newTime;
            }
        }
    }

    #endregion

    #region Public API

    public void SetObjective(Objective objective)
    {
        // Listeners must be cleared before the field changes, because
        // ClearObjectiveProgressListeners decides what to remove from the objective currently
        // stored.
        ClearObjectiveProgressListeners();
        this.objective = objective;
        template = this.objective.template as IncentivizedObjectiveTemplate;
        AttachObjectiveProgressListeners();

        UpdateObjective();
    }

    void AttachObjectiveProgressListeners()
    {
        if (objective == null) return;
        // Only record objectives react to live progress; other objective types refresh on enable,
        // on bundle load or on a new SetObjective.
        if (objective is RecordObjective)
        {
            AchievementManager.instance.OnRecordUpdated += RecordUpdated;
        }
    }

    void ClearObjectiveProgressListeners()
    {
        if (objective == null) return;
        if (objective is RecordObjective)
        {
            AchievementManager.instance.OnRecordUpdated -= RecordUpdated;
        }
    }

    void RecordUpdated(string recordID, double newValue)
    {
        // The record event fires for every record, so only the one named by the template's
        // specifier triggers a redraw.
        if (recordID.Equals(objective.template.specifier))
        {
            UpdateObjective();
        }
    }

    void UpdateObjective()
    {
        if (this.objective == null) return;

        Loot loot = this.objective.loot;
        Teammate teammate = null;
        // A teammate is looked up only for Wrestler or Shard loot that has a name; it adds a
        // teammate preview and the STARS and TALENT_NAME description parameters.
        if (loot.name != null)
        {
            switch (loot.type)
            {
                case LootType.Wrestler:
                case LootType.Shard:
                    teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier(loot.name);
                    break; 
            }
        }

        LocalizationParamsManager paramCaster = descriptionLabel.GetComponent<LocalizationParamsManager>();

        // A completed objective hides progress and uses the complete texts; otherwise the TASK,
        // CURRENT and REQUIRED parameters fill the localized terms.
        if (this.objective.completed)
        {
            nameLabel.GetComponent<Localize>().SetTerm("Panels/IncentivizedObjectives/Complete/Header");
            descriptionLabel.GetComponent<Localize>().SetTerm("Panels/IncentivizedObjectives/Complete/Description");

            progressLabel.gameObject.SetActive(false);
            actionButton.GetComponentInChildren<Localize>().SetTerm("Panels/IncentivizedObjectives/Complete/Button");
        }
        else
        {
            nameLabel.GetComponent<Localize>().SetTerm("Panels/IncentivizedObjectives/Header");
            descriptionLabel.GetComponent<Localize>().SetTerm("Panels/IncentivizedObjectives/Description");
            paramCaster.SetParameterValue("TASK", this.objective.GetDescription());

            progressLabel.gameObject.SetActive(true);
            progressLabel.GetComponent<Localize>().SetTerm(this.objective.GetProgressTerm());
            progressLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("CURRENT", this.objective.GetCurrentAmount().ToString());
            progressLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("REQUIRED", this.objective.GetAmount().ToString());


            actionButton.GetComponentInChildren<Localize>().SetTerm(this.objective.GetActionTerm());
        }

        if (teammate != null)
        {
            TeammatePanel teammatePanel = GetComponentInChildren<TeammatePanel>(true);
            teammatePanel.SetTeammate(teammate, null);
            teammatePanel.gameObject.SetActive(true);
            paramCaster.SetParameterValue("STARS", teammate.MinimumGrade.ToString());
            paramCaster.SetParameterValue("TALENT_NAME", LocalizationManager.GetTermTranslation(teammate.GetNameTerm()));
        }

        // With no end date the timer is hidden here, and Update never shows it again because it
        // skips such templates.
        if (!template.endDate.HasValue)
        {
            timerContainer.gameObject.SetActive(false);
        }

        // Icon replacement runs after all terms and parameters are set, and the offset moves the
        // inline icons 5 units down.
        SpriteManager.instance.ReplaceTextWithIcons(nameLabel);
        nameLabel.imageOffset = new Vector2(0, -5);

        SpriteManager.instance.ReplaceTextWithIcons(descriptionLabel);
        descriptionLabel.imageOffset = new Vector2(0, -5);
    }

    void UpdateTimeRemaining(double timeLeft)
    {
        // Above the 2-day limit the timer is hidden; below it, it is shown; at exactly the limit
        // nothing changes. For example, 3600 seconds left shows the timer at one hour, blue or red
        // depending on LimitedTimePackAlmostGone.
        if(timerContainer.gameObject.activeSelf && timeLeft > HIDE_TIMER_INTERVAL)
        {
            timerContainer.gameObject.SetActive(false);
            return;
        }

        if(timeLeft < HIDE_TIMER_INTERVAL)
        {
            if(!timerContainer.gameObject.activeSelf)
            {
                timerContainer.gameObject.SetActive(true);
            }

            // Time that has gone negative after the end date is clamped, so the label shows zero.
            timerLabel.text = StringFormatter.TimeStringForSeconds(Math.Max(0, (int)timeLeft), true);
            if (timeLeft > ConfigManager.instance.LimitedTimePackAlmostGone)
            {
                timerBackground.sprite = this.timerBackgroundBlue;
            }
            else
            {
                timerBackground.sprite = this.timerBackgroundRed;
            }
        }
    }

    public void ActionButtonPressed()
    {
        if(this.objective == null) return;

        if (this.objective.completed)
        {
            // Loot with zero quantity skips the roll, but the objective is still marked claimed.
            if (this.objective.loot.quantity > 0)
            {
                // The objective's loot is passed to RigOneLoot immediately before one roll of the
                // "shard_25_pack" table.
                LootTableManager.instance.RigOneLoot(this.objective.loot);
                LootTableManager.instance.RollLoot("shard_25_pack", 1, true);
            }

            ObjectiveManager.instance.ObjectiveClaimed(this.objective);

            AnalyticsManager.instance.TagEvent("Incentivized Objective Collected",
                                               new Dictionary<string, object>
                {
                    { "Screen", trackingTag },
                    { "Objective Type", ObjectiveTrackingType() }
                });
        }
        else
        {
            this.objective.NudgeTowardsAction();

            AnalyticsManager.instance.TagEvent("Incentivized Objective Tapped",
                                               new Dictionary<string, object>
                {
                    { "Screen", trackingTag },
                    { "Objective Type", ObjectiveTrackingType() }
                });
        }
    }
    public string ObjectiveTrackingType()
    {
        // Only record objectives whose specifier is "invites_sent" get a named type; all others
        // report "unknown".
        string type = "unknown";
        if ((this.objective is RecordObjective) && this.objective.template.specifier.Equals("invites_sent"))
        {
            type = "Invite Friends";
        }
        return type;
    }
    #endregion
}
