/*
 * Serializable journey save data: scenes to resume and one result per level key, updated through
 * Record, plus two static helpers that format a turn count as a one-decimal string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Umbra
{
    /// <summary>Journey state: resume scene and per-level turn results.</summary>
    [Serializable]
    public sealed class UmbraJourneyProgress
    {
        [Serializable]
        public sealed class Result
        {
            public string level;
            public int turns;
            public int bestTurns;
            public bool hasBest;
            public int BestTurns { get { return hasBest ? bestTurns : turns; } }
        }
        public string resumeScene, lastPlayedScene;
        public List<Result> results = new List<Result>();
        public int TotalTurns
        {
            get { int total = 0; foreach (var result in results) total += result.turns; return total; }
        }
        public void Record(string key, int turns)
        {
            turns = Math.Max(0, turns);
            // A repeat changes only bestTurns; turns keeps the first recorded count, which is what
            // TotalTurns sums.
            var existing = results.Find(r => r.level == key);
            if (existing != null)
            {
                existing.bestTurns = Math.Min(existing.BestTurns, turns);
                existing.hasBest = true;
                return;
            }
            results.Add(new Result { level = key, turns = turns, bestTurns = turns, hasBest = true });
        }

        public static string Lunar(int turns)
        {
            // 10 turns give 1.25, rounded to 1.3 and printed as "1,3" because ru-RU uses a comma
            // separator.
            return Math.Round((decimal)turns / 8, 1, MidpointRounding.AwayFromZero).ToString("0.0", CultureInfo.GetCultureInfo("ru-RU"));
        }

        public static string Earth(int turns)
        {
            // 3 turns give 90 / 8 = 11.25, printed as "11,3".
            return Math.Round(turns * 30m / 8, 1, MidpointRounding.AwayFromZero).ToString("0.0", CultureInfo.GetCultureInfo("ru-RU"));
        }
    }
}
