/*
 * Keeps one rival teammate at a time, replacing it once a configured interval has passed since the
 * last assignment, and queues the following rival in advance. Nothing happens until
 * LoadFromSaveState restores the timestamp and ids and sets the loaded flag, which both the
 * throttled Update check and the public getter wait for. When a change is due, the queued id is
 * promoted, a fresh queued rival is drawn, the challenge badge is raised, OnRivalChanged fires and
 * a save is requested. GetNewRandomRival draws from two-star and three-star pools of eligible
 * teammates.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using System.Collections.Generic;
using System;

public class RivalsManager : Singleton<RivalsManager>
{
    const string LastRivalSetTimeKey = "last_rival_assigned_secs";
    const string CurrentRivalKey = "current_rival";
    const string NextRivalIdKey = "next_rival";

    /// <summary>
    /// Aligned to an interval boundary when set; a missing save value loads as the Unix epoch, so
    /// the elapsed time is large enough to force a new rival.
    /// </summary>
    private DateTime LastRivalSetAt;
    private Teammate CurrentRival;
    private string NextRivalId = string.Empty;

    public Action OnRivalChanged;

    /// <summary>
    /// Chance that a draw uses the two-star pool when that pool is non-empty, about two in three.
    /// </summary>
    const double TWO_STAR_ODDS = 0.66666;
    private bool _loaded = false;

    const bool RIVAL_REFRESHES_ON_LOCAL_TIMEZONE = false;

    /// <summary>
    /// Unscaled whole seconds at which Update next runs the check; starting at zero, the first
    /// check runs once unscaled time reaches one second.
    /// </summary>
    private int nextCheck;
    private int CHECK_TIMEFRAME_SECONDS = 10;

    private void Start()
	{
	}

    public IAlliedCombatant CheckAndGetCurrentRival()
    {
        CalcCurrentRivalIfNeeded();
        return CurrentRival;
    }

    private void CalcCurrentRivalIfNeeded()
    {
        if (!_loaded)
        {
            EditorLog.LogError("Tried to get next rival before save game loaded");
            return;
        }

        double timeSinceLastRival = (CurrentTime() - LastRivalSetAt).TotalSeconds;

        // A new rival is due when none is held (for example, the saved id matched no teammate) or
        // the elapsed seconds exceed the configured interval.
        if (CurrentRival == null
            || timeSinceLastRival == double.MaxValue
            || timeSinceLastRival > ConfigManager.instance.TimeBetweenNewRivalSecs)
        {
            // The queued id is promoted; if it no longer resolves to a teammate, a random rival is
            // drawn instead. Both branches bump the challenge-button badge and flag the new-rival
            // notice.
            if (!string.IsNullOrEmpty(NextRivalId))
            {
                CurrentRival = TeammateManager.instance.TeammateForIdentifier(NextRivalId);
                if (CurrentRival == null)
                {
                    CurrentRival = GetNewRandomRival(string.Empty);
                }
                BadgeManager.instance.AddToItemCount(BadgeManager.BadgeLocation.ChallengeButton, 1);
                BadgeManager.instance.BadgeNotifyNewRival = true;
            }
            else
            {
                CurrentRival = GetNewRandomRival(string.Empty);
                BadgeManager.instance.AddToItemCount(BadgeManager.BadgeLocation.ChallengeButton, 1);
                BadgeManager.instance.BadgeNotifyNewRival = true;
            }

            // Queues the next rival now, excluding the one just chosen so the two ids differ.
            NextRivalId = GetNewRandomRival(CurrentRival.Identifier).Identifier;

            // Divides and then multiplies by the interval, so with whole-number division the stamp
            // falls on the start of the current interval: with an interval of 3600 and a Unix time
            // of 7500, 7500/3600 = 2, giving 7200.
            LastRivalSetAt = BackendManager.FromUnixTime(BackendManager.ToUnixTime(CurrentTime()) / ConfigManager.instance.TimeBetweenNewRivalSecs * ConfigManager.instance.TimeBetweenNewRivalSecs);

            if (OnRivalChanged != null)
            {
                OnRivalChanged();
            }

            SaveManager.instance.Save(false);
        }
    }

    private void Update()
    {
        if (!_loaded)
            return;

        // Unscaled time keeps the throttle running when Time.timeScale is zero; the check runs at
        // most once per CHECK_TIMEFRAME_SECONDS.
        int currentTime = (int)Time.unscaledTime;
		if(currentTime > nextCheck)
		{
            nextCheck = currentTime + CHECK_TIMEFRAME_SECONDS;
            CalcCurrentRivalIfNeeded();
		}
	}

    /// <summary>
    /// Only teammates allowed to be rivals qualify. The excluded id is skipped, and so are circuit
    /// participants not available in the player's current circuit. The rest are sorted by
    /// MinimumGrade into the two pools; other grades are ignored. An empty exclusion id excludes no
    /// one.
    /// </summary>
    private Teammate GetNewRandomRival(string excludeTeammateId)
    {
        List<Teammate>allTeammates = TeammateManager.instance.GetAllTeammates();
        List<Teammate>possibleRivalsTwoStar = new List<Teammate>();
        List<Teammate>possibleRivalsThreeStar = new List<Teammate>();
        for (int i = 0; i < allTeammates.Count; i++)
        {
            Teammate possibleRival = allTeammates[i];

            if (!string.IsNullOrEmpty(excludeTeammateId)
                && possibleRival.Identifier == excludeTeammateId)
            {
                continue;
            }

            if(!possibleRival.CanBeRival) { continue; }

            if (possibleRival.CircuitsParticipant() && !possibleRival.AvailableInPlayersCurrentCircuit())
            { 
                continue; 
            }
            
            switch (possibleRival.MinimumGrade)
            {
                // Can be rival at grade 2
                case (int)TeammateGrade.Two:
                    possibleRivalsTwoStar.Add(possibleRival);
                    break;

                case (int)TeammateGrade.Three:
                    possibleRivalsThreeStar.Add(possibleRival);
                    break;
            }
        }

        // Empty pools are only logged; the draw below still goes ahead.
        if(possibleRivalsTwoStar.Count == 0)
        {
            EditorLog.LogError("No Two Star Teammates when drawing new Rival during circuit " + CircuitsManager.instance.PlayersCurrentCircuit.Identifier);
        }

        if (possibleRivalsThreeStar.Count == 0)
        {
            EditorLog.LogError("No Three Star Teammates when drawing new Rival during circuit " + CircuitsManager.instance.PlayersCurrentCircuit.Identifier);
        }

        // Two-star is chosen when the roll is within TWO_STAR_ODDS and that pool has entries, or
        // whenever the three-star pool is empty. For example, a roll of 0.8 with both pools filled
        // picks three-star.
        if ((UnityEngine.Random.value <= TWO_STAR_ODDS && possibleRivalsTwoStar.Count > 0) || possibleRivalsThreeStar.Count == 0)
        {
            return possibleRivalsTwoStar.GetRandom();
        }
        else
        {
            return possibleRivalsThreeStar.GetRandom();
        }
    }

    public void AttachSaveListeners()
    {
        SaveManager.instance.OnSaveStateLoadStarted += LoadFromSaveState;
        SaveManager.instance.OnSaveStateSaveStarted += SaveToSaveState;
    }

    public void LoadFromSaveState(ISaveState saveState)
    {
        // Stored as Unix seconds in a double and truncated to long; a missing key gives 0.
        LastRivalSetAt = BackendManager.FromUnixTime((long)saveState.ValueOrDefault(LastRivalSetTimeKey, 0.0, "general"));
        NextRivalId = saveState.ValueOrDefault(NextRivalIdKey, string.Empty, "general");
        string currentRivalId = saveState.ValueOrDefault(CurrentRivalKey, string.Empty, "general");

        // A linear scan matches the saved id; an empty or unknown id leaves CurrentRival
        // unchanged, null on a first load, so the next check draws a rival.
        if (!string.IsNullOrEmpty(currentRivalId))
        {
            List<Teammate> allTeammates = TeammateManager.instance.GetAllTeammates();
            for (int i = 0; i < allTeammates.Count; i++)
            {
                Teammate teammate = allTeammates[i];
                if (teammate.Identifier == currentRivalId)
                {
                    CurrentRival = teammate;
                    break;
                }
            }
        }

        _loaded = true;
    }

    public void SaveToSaveState(ISaveState saveState)
    {
        saveState.SetValue(LastRivalSetTimeKey, (double)BackendManager.ToUnixTime(LastRivalSetAt), "general");
        saveState.SetValue(NextRivalIdKey, NextRivalId, "general");

        // With no rival, the current-rival key is left unwritten and an error is logged.
        if (CurrentRival != null)
        {
            saveState.SetValue(CurrentRivalKey, CurrentRival.Identifier, "general");
        }
        else
        {
            EditorLog.LogError("Tried to save Current Rival ID, but Rival is null.");
        }
    }

    /// <summary>
    /// The interval minus the elapsed seconds, truncated toward zero: an interval of 3600 with
    /// 3599.7 s elapsed gives 0. The result is negative once the interval has passed but the
    /// throttled check has not yet run.
    /// </summary>
    public int TimeLeftForCurrentRival()
    {
        DateTime newRivalTime = CurrentTime();
        double timeLeftForRival = (ConfigManager.instance.TimeBetweenNewRivalSecs - (newRivalTime - LastRivalSetAt).TotalSeconds);
        return (int)timeLeftForRival;
    }

    public DateTime NextRivalAt()
    {
        return LastRivalSetAt.AddSeconds(ConfigManager.instance.TimeBetweenNewRivalSecs);
    }

    private DateTime CurrentTime()
    {
        return BackendManager.instance.GetTime();
    }

    /// <summary>
    /// Resolves the queued id, or returns null when none is queued.
    /// </summary>
    public Teammate NextRival()
    {
        if (string.IsNullOrEmpty(NextRivalId))
            return null;
        return TeammateManager.instance.TeammateForIdentifier(NextRivalId);
    }

    internal bool Loaded()
    {
        return _loaded;
    }
}
