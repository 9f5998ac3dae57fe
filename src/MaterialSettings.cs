using System;
using System.Collections.Generic;
using THUtils;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The materials shared by the level structures, and the fog/colour presets of the planet that the
/// menu easter egg switches between.
/// </summary>
public class MaterialSettings : ScriptableSingleton<MaterialSettings>
{
    [Serializable]
    public class FogmapSetup
    {
        public Color FogColor = Color.white;
        public Color PlanetColor = Color.white;
    }

    [SerializeField] private Material _levelStructureMaterial;
    [SerializeField] private Material _levelStructureBatchMaterial;
    [SerializeField] private Material _planetMaterial;
    [SerializeField] private string _fogColorProperty = "_FogColor";
    [SerializeField] private List<FogmapSetup> _fogmapSetups = new List<FogmapSetup>();

    [NonSerialized] private int _currentSetup = -1;

    public Material LevelStructureMaterial
    {
        get { return _levelStructureMaterial; }
    }

    public Material LevelStructureBatchMaterial
    {
        get { return _levelStructureBatchMaterial; }
    }

    /// <summary>
    /// Applies a random preset: its fog colour to the planet and structure materials, its planet
    /// colour to the planet material.
    /// </summary>
    public void SetRandomFogmapSetup(bool differentFromCurrent)
    {
        var count = _fogmapSetups.Count;
        if (count == 0) return;
        var index = Random.Range(0, count);
        // Shifting a repeat by 1..count-1 keeps the other presets equally likely.
        if (differentFromCurrent && count > 1 && index == _currentSetup)
            index = (index + Random.Range(1, count)) % count;
        _currentSetup = index;

        var setup = _fogmapSetups[index];
        foreach (var material in new[] {_levelStructureMaterial, _levelStructureBatchMaterial, _planetMaterial})
        {
            if (material != null) material.SetColor(_fogColorProperty, setup.FogColor);
        }
        if (_planetMaterial != null) _planetMaterial.color = setup.PlanetColor;
    }
}
