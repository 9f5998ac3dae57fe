using System;
using System.Collections.Generic;
using ProceduralToolkit;
using THUtils;
using UnityEngine;

/// <summary>
/// Voice lines the commander drops when a wave starts: one per wave from _firstWave on, drawn at
/// random and not repeated until Reset.
/// </summary>
public class FunnyCommanderLinesConfig : ScriptableSingleton<FunnyCommanderLinesConfig>
{
    [SerializeField] private AudioClip[] _lines = new AudioClip[0];
    [SerializeField] private int _firstWave = 1;
    [SerializeField] private float _delay = 3f;

    [NonSerialized] private List<AudioClip> _remaining;

    public void WaveStarted(int wave)
    {
        if (_remaining == null) _remaining = new List<AudioClip>(_lines);
        if (wave < _firstWave || _remaining.Count == 0) return;
        var line = _remaining.PopRandom();
        // Delayed on WaveManager, so a line still pending when the game scene ends is dropped.
        WaveManager.Instance.DelayExec(_delay, () => AudioManager.Instance.PlayEffect(line, Player.Instance.transform.position));
    }

    /// <summary>
    /// Makes every line available again (the asset outlives the game scene).
    /// </summary>
    public void Reset()
    {
        _remaining = null;
    }
}
