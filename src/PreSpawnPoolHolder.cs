using THUtils;

/// <summary>
/// Prefabs to pre-warm in the PoolManager pools. Only referenced as a resource (THResources).
/// </summary>
public class PreSpawnPoolHolder : ScriptableSingleton<PreSpawnPoolHolder>
{
}
