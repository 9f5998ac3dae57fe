using ProceduralToolkit;
using THUtils;
using UnityEngine;

/// <summary>
/// The decals laid into a new crater.
/// </summary>
public class CraterSetup : ScriptableSingleton<CraterSetup>
{
    [SerializeField] private GameObject[] _craterDecals = new GameObject[0];

    /// <summary>
    /// Places one random decal at the crater, under its transform (whose up is the surface normal),
    /// spun randomly around that normal.
    /// </summary>
    public void SpawnCraterDecals(Transform crater)
    {
        if (_craterDecals.Length == 0) return;
        var decal = Instantiate(_craterDecals.GetRandom(), crater);
        decal.transform.localPosition = Vector3.zero;
        decal.transform.localRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
    }
}
