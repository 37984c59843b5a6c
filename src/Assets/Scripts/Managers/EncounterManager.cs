/*
 * Shows character dialogs around bosses: when a boss appears, beats the player or is knocked out,
 * plus callouts on reaching a new stage and after prestige. ShowCharacterDialog either displays a
 * dialog at once, adding a blocker and pausing combat until WaitForTap sees a tap, or, while other
 * UI is busy, appends it to a queue that one QueueShowCharacterDialog coroutine drains.
 * lostToBossAtStage stops the intro and loss dialogs from repeating at one stage, and
 * prevFurthestStage, refreshed on every opponent change, decides whether a knockout triggers a
 * stage callout.
 */
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EncounterManager : Singleton<EncounterManager> {

    /// <summary>
    /// Holds the arguments of a ShowCharacterDialog call deferred while other UI is busy; entries
    /// are replayed in insertion order.
    /// </summary>
    private class QueuedEncounter {
        public string identifier;
        public string text;
        public Action callback;

        public QueuedEncounter(string identifier, string text, Action callback) {
            this.identifier = identifier;
            this.text = text;
            this.callback = callback;
        }
    }

    /// <summary>
    /// Highest stage reached as of the last opponent change; a knockout compares the current Stage
    /// against it to detect a newly reached stage.
    /// </summary>
    private int prevFurthestStage = 0;
    /// <summary>
    /// Stage of the most recent boss loss, zero before any loss.
    /// </summary>
    private int lostToBossAtStage = 0;

    List<QueuedEncounter> queue = new List<QueuedEncounter>();

    /// <summary>
    /// Subscribes in Awake, so OpponentManager.instance must already exist at this point.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
        OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
        OpponentManager.instance.OnOpponentVictory += OnOpponentVictory;
    }

    public void ShowCharacterDialog(string identifier, string text, Action callback = null, bool forceShow = false) {
        // forceShow skips the busy check entirely; the boss knockout dialog relies on this.
        if (!forceShow) {
            if (CanvasTeammateEliminatedIcon.PrestigeAnimationPlaying || DialogManager.instance.IsAnyDialogShowing() || GameController.instance.CircuitCompletedAnimationShowing || GameController.instance.CircuitCompletedAnimationPreppedToShow || GameController.instance.revealCardDialog.gameObject.activeInHierarchy) {
                queue.Add(new QueuedEncounter(identifier, text, callback));
                // Only the item that makes the queue non-empty starts the draining coroutine;
                // later items join the list that coroutine is already working through.
                if( queue.Count == 1)
                    StartCoroutine(QueueShowCharacterDialog());
                return;
            }
        }
        Teammate teammate = TeammateManager.instance.TeammateForIdentifier(identifier);
        GuideManager.instance.AddBlocker(GameController.instance.dialogCanvas.gameObject);
        var dialog = GuideManager.instance.AddCharacterDialog(true, GameController.instance.dialogCanvas.gameObject, Vector3.zero);
        dialog.SetSmallCharacterImage(BackendManager.instance.LoadAsset<Sprite>("Sprites/Cards/" + teammate.SpriteName));
        dialog.HeaderText.GetComponent<Localize>().SetTerm(teammate.GetNameTerm());
        dialog.TypewriterMessageText(text);
        // Both combat sides stay paused until WaitForTap clears these flags after the tap.
        CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;
        StartCoroutine(WaitForTap(callback));
    }

    /// <summary>
    /// Polls every frame until the blocker is tapped, then undoes the setup from
    /// ShowCharacterDialog and runs the callback last.
    /// </summary>
    IEnumerator WaitForTap(Action callback = null) {
        while (!GuideManager.instance.Blocker.HasBeenClicked) yield return null;
        CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = false;
        GuideManager.instance.RemoveBlocker();
        GuideManager.instance.RemoveCharacterDialog();
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap, AudioModifiers.EmitterOptions.Exclusive);
        if( callback != null) callback();
    }
        
    IEnumerator DelayedShowCharacterDialog(float delay, string identifier, string text, Action callback = null) {
        yield return new WaitForSeconds(delay);
        ShowCharacterDialog(identifier, text, callback);       
    }

    /// <summary>
    /// Waits in half-second steps until none of the busy conditions hold, then shows one queued
    /// dialog per pass, going through the same check in ShowCharacterDialog.
    /// </summary>
    IEnumerator QueueShowCharacterDialog() {
        while (HasQueuedDialogs()) {
            while (CanvasTeammateEliminatedIcon.PrestigeAnimationPlaying || DialogManager.instance.IsAnyDialogShowing() || GameController.instance.CircuitCompletedAnimationShowing || GameController.instance.CircuitCompletedAnimationPreppedToShow || GameController.instance.revealCardDialog.gameObject.activeInHierarchy) {
                yield return new WaitForSeconds(0.5f);
            }
            // Checked again because ClearQueuedDialogs may have emptied the list during the wait.
            if (queue.Count > 0) {
                QueuedEncounter queued = queue.Pop(0);
                ShowCharacterDialog(queued.identifier, queued.text, queued.callback);     
            }
        }
    }

    public bool HasQueuedDialogs() {
        return queue.Count > 0;
    }

    public void ClearQueuedDialogs() {
        queue.Clear();
    }

    public void OnOpponentVictory(Opponent opp) {
        if (opp.OppType == Opponent.OpponentType.Boss) {
            Encounter enc = OpponentManager.instance.GetCurrentEncounter();
            // Recording the stage makes a repeat loss at that stage, and the boss intro on the
            // retry, show no dialog.
            if (enc != null && enc.EncounterStage != lostToBossAtStage) {
                lostToBossAtStage = enc.EncounterStage;
                ShowCharacterDialog(enc.OpponentId, enc.GetText(Encounter.NarrativeType.Loss));
                AudioManager.instance.PlaySound(AudioManager.instance.challengerLoss, AudioModifiers.EmitterOptions.Exclusive);
            }
        }
    }

    public void OnOpponentKnockedOut(Opponent opp, double dmg) {
        if (opp.OppType == Opponent.OpponentType.Boss) {
            Encounter enc = OpponentManager.instance.GetCurrentEncounter();
            if (enc != null) {
                AudioManager.instance.PlaySound(AudioManager.instance.challengerWin, AudioModifiers.EmitterOptions.Exclusive);
                // The shard reveal is the tap callback, so the pack opens only after the win text
                // is dismissed.
                ShowCharacterDialog(enc.OpponentId, enc.GetText(Encounter.NarrativeType.Win), () => {
                    // A first-time encounter with a positive override uses the override instead of
                    // the computed shards; repeats always use ShardsForKnockout. With override 50
                    // and computed 10, the first win gives 50 and a repeat gives 10.
                    int shardsToGive = OpponentManager.instance.ShardsForKnockout(opp, enc.IsRepeat);
                    if (!enc.IsRepeat && enc.ShardRewardAmountOverride > 0) {
                        shardsToGive = enc.ShardRewardAmountOverride;
                    }
                    Loot[] loot = new Loot[] { new Loot(LootType.Shard, enc.OpponentId, shardsToGive) };

                    RevealCardDialog dialog = GameController.instance.revealCardDialog;
                    dialog.challengerDefeatedDrop = true;
                    dialog.circuitBoss = enc.IsCircuitBoss;
                    dialog.GetComponent<GenericDialog>().SetDialogVisible(true);               
                    dialog.PresentLoot(loot, "standard_pack");             
                }, true);
                   
            }
        }
        // A callout plays only on match 1 of a stage beyond the furthest stage recorded at the
        // last opponent change, and only when the callout opponent's skeleton asset is downloaded;
        // it appears after one second.
        if (OpponentManager.instance.Match == 1) {
            if (prevFurthestStage < OpponentManager.instance.Stage) {
                Encounter enc = OpponentManager.instance.GetCalloutForCurrentStage();
                Opponent opp2;
                if (enc != null && OpponentManager.instance.OpponentsById.TryGetValue(enc.OpponentId, out opp2) && BackendManager.instance.IsAssetDownloaded(opp2.SkeletonName)) {
                    StartCoroutine(DelayedShowCharacterDialog(1.0f, enc.OpponentId, enc.GetText(Encounter.NarrativeType.Callout)));
                }
            }
        }
    }

    public void OnOpponentChanged(Opponent opp) {
        if (opp.OppType == Opponent.OpponentType.Boss) {
            Encounter enc = OpponentManager.instance.GetCurrentEncounter();
            if (enc != null && enc.EncounterStage != lostToBossAtStage) {
                ShowCharacterDialog(enc.OpponentId, enc.GetText(Encounter.NarrativeType.Encounter));
                AudioManager.instance.PlaySound(AudioManager.instance.challengerIntro, AudioModifiers.EmitterOptions.Exclusive);
            }
        }
        // Updated after the boss check so the next knockout compares against the stage reached as
        // of this opponent.
        prevFurthestStage = OpponentManager.instance.GetHighestStageReached(true);
    }

    public void OnPrestige() {
        Encounter enc = OpponentManager.instance.GetCurrentPrestigeNarrative();
        Opponent opp;
        // Uses the same asset-download check and one-second delay as the stage callout.
        if (enc != null && OpponentManager.instance.OpponentsById.TryGetValue(enc.OpponentId, out opp) && BackendManager.instance.IsAssetDownloaded(opp.SkeletonName)) {
            StartCoroutine(DelayedShowCharacterDialog(1.0f, enc.OpponentId, enc.GetText(Encounter.NarrativeType.Prestige)));
        }
    }

}
