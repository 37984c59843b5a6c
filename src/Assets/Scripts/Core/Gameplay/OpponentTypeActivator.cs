/*
 * Shows or hides its GameObject according to the current opponent and the opponent manager's
 * fail-loop and stage state, re-evaluated on each opponent change. Only the
 * BossWithActiveTeammates type also listens for teammate knockouts, revivals and roster changes,
 * and the same check guards unsubscription in OnDestroy. The public handlers drop their arguments
 * and all call the one parameterless evaluation. Because subscriptions stay in place while the
 * object is inactive, a hidden object can switch itself back on.
 */
using System.Collections.Generic;

using IdleEngine.Modules;
using IdleEngine.Models;

using UnityEngine;

public class OpponentTypeActivator : MonoBehaviour
{
    [SerializeField]
    private OpponentType _opponentType;
    /// <summary>
    /// When false, every change is ignored until the guide has finished, leaving the object in
    /// whatever state it already had.
    /// </summary>
    public bool ChangeStateDuringTutorial = true;

    private void Start()
    {
        OpponentManager.instance.OnOpponentChanged += OnStateChanged;
        if (_opponentType == OpponentType.BossWithActiveTeammates)
        {
            CombatManager.instance.OnTeammateKnockedOut += OnTeammateKOStatusChanged;
            CombatManager.instance.OnTeammateRevived += OnTeammateKOStatusChanged;
            CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;
        }
        OnStateChanged();
    }

    private void OnDestroy()
    {
        OpponentManager.instance.OnOpponentChanged -= OnStateChanged;
        if (_opponentType == OpponentType.BossWithActiveTeammates)
        {
            CombatManager.instance.OnTeammateKnockedOut -= OnTeammateKOStatusChanged;
            CombatManager.instance.OnTeammateRevived -= OnTeammateKOStatusChanged;
            CombatManager.instance.OnTeammatesChanged -= OnTeammatesChanged;
        }
    }

    public void OnStateChanged(Opponent opponent)
    {
        OnStateChanged();
    }

    public void OnTeammateKOStatusChanged(IAlliedCombatant teammate)
    {
        OnStateChanged();
    }

    public void OnTeammatesChanged(IList<Teammate> teammates)
    {
        OnStateChanged();
    }

    private void OnStateChanged()
    {
        if (!ChangeStateDuringTutorial && !GuideManager.instance.HasGuideFinished())
        {
            return;
        }

        bool isBoss = OpponentManager.instance.CurrentOpponent.IsBoss;
        bool failedLoop = OpponentManager.instance.FailLoop;
        // A stage counts as finished once it reaches or passes the configured MaxStage.
        bool stageFinished = OpponentManager.instance.Stage >= ConfigManager.instance.CurrentOpponentConfig.MaxStage;
        bool onlyBossActive = CombatManager.instance.BossOnlyActive();
        // All four flags are read on every call, but each case uses only some of them.
        switch (_opponentType)
        {
            case OpponentType.Jobber:
                gameObject.SetActive(!isBoss);
                break;
            case OpponentType.JobberBeforeTryingBoss:
                // This shows jobbers only before the player has entered the fail loop.
                gameObject.SetActive(!isBoss && !failedLoop);
                break;
            case OpponentType.JobberAfterLeavingBoss:
                // This shows jobbers only after the fail loop began, and only while the stage is
                // below MaxStage.
                gameObject.SetActive(!isBoss && failedLoop && !stageFinished);
                break;
            case OpponentType.Boss:
                gameObject.SetActive(isBoss && !onlyBossActive);
                break;
            case OpponentType.BossWithActiveTeammates:
                // Unlike Boss, this ignores BossOnlyActive and instead needs at least one teammate
                // who is not knocked out.
                gameObject.SetActive(isBoss && IsAnyTeammateActive());
                break;
        }
    }

    /// <summary>
    /// A linear scan that returns on the first teammate who is not knocked out. An empty list gives
    /// false.
    /// </summary>
    private bool IsAnyTeammateActive()
    {
        List<Teammate> teammates = CombatManager.instance.GetTeammates();
        for (int i = 0; i < teammates.Count; i++)
        {
            if (!teammates[i].IsKnockedOut())
            {
                return true;
            }
        }
        return false;
    }

    public enum OpponentType
    {
        Jobber,
        JobberBeforeTryingBoss,
        JobberAfterLeavingBoss,
        Boss,
        BossWithActiveTeammates
    }
}
