/*
 * Shows the current boss while Stage is below the configured MaxStage, and the current opponent
 * otherwise. It reloads that opponent when the object is enabled, or after an opponent victory, if
 * the choice has changed.
 */
using System.Collections;
using UnityEngine;

public class PreviewBossAnimation : BaseOpponentAnimation<Spine.Unity.SkeletonGraphic>
{
    protected override int minGraphicsLevelForAnimation { get { return 1; } }
    protected override bool showWhenDialogShowing { get { return true; } }

    /// <summary>
    /// Set only after Start has loaded the first opponent, so OnEnable does not start a second load
    /// alongside it.
    /// </summary>
    bool started = false;

    protected override IEnumerator Start()
    {
        yield return base.Start();
        yield return SetOpponent(GetOpponent());

        IdleEngine.Modules.OpponentManager.instance.OnOpponentVictory += OnOpponentVictory;
        started = true;
    }

    void OnEnable()
    {
        if (started && opponent != GetOpponent())
        {
            StartCoroutine(SetOpponent(GetOpponent()));
        }
    }

    void OnDestroy()
    {
        IdleEngine.Modules.OpponentManager.instance.OnOpponentVictory -= OnOpponentVictory;
    }

    public void OnOpponentVictory(IdleEngine.Models.Opponent opp)
    {
        // Skipped while inactive, since Unity cannot start a coroutine on an inactive object;
        // OnEnable catches up later.
        if (gameObject.activeInHierarchy && opponent != GetOpponent())
        {
            StartCoroutine(SetOpponent(GetOpponent()));
        }
    }

    IdleEngine.Models.Opponent GetOpponent()
    {
        return IdleEngine.Modules.OpponentManager.instance.Stage < IdleEngine.Modules.ConfigManager.instance.CurrentOpponentConfig.MaxStage ? 
            IdleEngine.Modules.OpponentManager.instance.CurrentBoss : IdleEngine.Modules.OpponentManager.instance.CurrentOpponent;
    }
}
