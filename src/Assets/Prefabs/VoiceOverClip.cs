/*
 * Holds the data for one voice-over clip and scores how well the clip fits a set of scope weights.
 * CalculateScore picks the best fully matched scope and also stores the result in cachedScore, so
 * callers can read the last score without recomputing it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class VoiceOverClip {

    public string file;
    public string speakerId;
    public string eventId;

    public List<string[]> scopes;
    public string priority;
    public double probability;
    public double rateLimit;
    public bool canvasOnly;

    public DateTime lastPlayed = DateTime.MinValue;
    /// <summary>
    /// CalculateScore also leaves -1 here when no scope scores are supplied or no scope fully
    /// matches, and 0 when the clip has no scopes.
    /// </summary>
    public double cachedScore = -1f; // -1 indicates uncalcuilated

    public VoiceOverClip(string file, string speakerId, string eventId, List<string[]> scopes, string priority, double probabilty, double rateLimit, bool canvasOnly) {
        this.file = file;
        this.speakerId = speakerId;
        this.eventId = eventId;
        this.scopes = scopes;
        this.priority = priority;
        this.probability = probabilty;
        this.rateLimit = rateLimit;
        this.canvasOnly = canvasOnly;
    }

    /// <summary>
    /// Each scope is a list of keys whose values are summed, and the best sum wins. For example,
    /// scopes [["a","b"],["c"]] with scores {a:1,b:2} give 3, because "c" is missing and its scope
    /// is skipped.
    /// </summary>
    public double CalculateScore(Dictionary<string, double> scopeScores) {
        if (this.scopes.Count == 0) {
            this.cachedScore = 0.0f;
            return 0.0f;
        }

        // Reset before the early return below, so an earlier score is not kept when no scores are
        // available.
        this.cachedScore = -1f;
        if (scopeScores == null || scopeScores.Count == 0) {
            return -1.0f;
        }

        // Starting at -1 means the result stays -1 when no scope qualifies. It also stays -1 when
        // every matched sum is below -1.
        double maxScore = -1f;
        for (int i = 0; i < this.scopes.Count; i++) {
            string[] scopeSubparts = this.scopes[i];
            double score = 0;
            bool hasMissingAttributes = false;
            // An empty key array never enters this loop, so it counts as a full match scoring 0.
            for (int j = 0; j < scopeSubparts.Length; j++) {
                double scopeValue;
                if (scopeScores.TryGetValue(scopeSubparts[j], out scopeValue)) {
                    score += scopeValue;
                } else {
                    // A scope only counts when every one of its keys has a score; one missing key
                    // discards the whole scope.
                    hasMissingAttributes = true;
                    break;
                }
            }

            if (!hasMissingAttributes) {
                maxScore = Math.Max(score, maxScore);
            }
        }

        this.cachedScore = maxScore;
        return maxScore;
    } 

}
