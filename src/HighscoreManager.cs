/*
 * Stores the ranked table in PlayerPrefs under keys built from the slot index. Entries rebuilds
 * the list on every read, and LowestHighscore, HighestHighscore and AddHighscore each start from a
 * fresh copy, so nothing is cached between calls.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The top ten scores with initials and wave, kept in PlayerPrefs, best first.
/// </summary>
public static class HighscoreManager
{
    public const int MaxEntries = 10;

    public struct Entry
    {
        public string Initials;
        public float Score;
        public int Wave;
    }

    public static List<Entry> Entries
    {
        get
        {
            var entries = new List<Entry>();
            // Reading stops at the first slot without a Score key. AddHighscore writes slots from
            // 0 upward with no gaps, so no stored entry is skipped.
            for (int i = 0; i < MaxEntries && PlayerPrefs.HasKey("Highscore" + i + "Score"); i++)
            {
                entries.Add(new Entry
                {
                    Initials = PlayerPrefs.GetString("Highscore" + i + "Initials"),
                    Score = PlayerPrefs.GetFloat("Highscore" + i + "Score"),
                    Wave = PlayerPrefs.GetInt("Highscore" + i + "Wave")
                });
            }
            return entries;
        }
    }

    /// <summary>
    /// A score must beat this to enter the table; 0 while the table has free places.
    /// </summary>
    public static float LowestHighscore
    {
        get
        {
            var entries = Entries;
            return entries.Count < MaxEntries ? 0 : entries[entries.Count - 1].Score;
        }
    }

    public static float HighestHighscore
    {
        get
        {
            var entries = Entries;
            return entries.Count == 0 ? 0 : entries[0].Score;
        }
    }

    public static void AddHighscore(string initials, float score, int wave)
    {
        var entries = Entries;
        // Strict greater-than puts a tie after the equal scores already stored; e.g. 50 into [80,
        // 50, 20] lands at index 2.
        int index = entries.FindIndex(e => score > e.Score);
        if (index < 0) index = entries.Count;
        // A full table with no lower score gives index 10, and the new score is dropped.
        if (index >= MaxEntries) return;

        entries.Insert(index, new Entry { Initials = initials, Score = score, Wave = wave });
        // Writing only the first ten pushes the old tenth entry out, because its slot is
        // overwritten by the shifted ninth.
        for (int i = 0; i < entries.Count && i < MaxEntries; i++)
        {
            PlayerPrefs.SetString("Highscore" + i + "Initials", entries[i].Initials);
            PlayerPrefs.SetFloat("Highscore" + i + "Score", entries[i].Score);
            PlayerPrefs.SetInt("Highscore" + i + "Wave", entries[i].Wave);
        }
        PlayerPrefs.Save();
    }
}
