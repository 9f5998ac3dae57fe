using System.Collections.Generic;
using THUtils;
using UnityEngine;

/// <summary>
/// Prefabs to pre-warm in the PoolManager pools. Only referenced as a resource (THResources).
/// </summary>
public class PreSpawnPoolHolder : ScriptableSingleton<PreSpawnPoolHolder>
{
    [SerializeField] private List<GameObject> _prefabs = new List<GameObject>();
}
