/*
 * Generates the level when the scene starts. It initializes the PlanetMarker on the same object,
 * runs the setup's generation coroutine under the structure root, and then spawns
 * WaveManager.DebugCraterCount random craters if that count is positive.
 */
using System.Collections;
using AdvancedInspector;
using THUtils;
using UnityEngine;
using Random = UnityEngine.Random;

public class LevelGenerationManager : Singleton<LevelGenerationManager>
{
    [SerializeField]
    private Transform _levelStructureRoot;

    [SerializeField, Spacing]
    private LayerMask _gizmosPreviewLayers = 2560;
    [SerializeField]
    private bool _drawMovingBlockers = true;
    [SerializeField]
    private float _craterDistanceMultiplyer = 0.5f;

    protected override void Awake()
    {
        base.Awake();
        Debug.Log(LevelGenerationSetup.Instance);
    }

    private void Start()
    {
        GenerateLevel();
    }

    private void OnDrawGizmosSelected()
    {
        // Draws editor gizmos for the pathfinding node grid, filtered by _gizmosPreviewLayers and
        // optionally including moving blockers.
        PathFindingManager.Instance.DoNodeGridGizmos(_gizmosPreviewLayers, _drawMovingBlockers);
    }

    [Inspect]
    private void GenerateLevel()
    {
        GetComponent<PlanetMarker>().Init();

        // Stops any earlier generation or crater spawning on this component before a new run
        // starts.
        StopAllCoroutines(); 
        StartCoroutine(LevelGenerationSetup.Instance.DoLevelGeneration(_levelStructureRoot, () =>
        {
            Debug.Log("done");

            if (WaveManager.Instance.DebugCraterCount > 0)
                StartCoroutine(SpawnCraters(WaveManager.Instance.DebugCraterCount));
        }));
    }

    private IEnumerator SpawnCraters(int count)
    {
        for(int iCrater = 0; iCrater < count; ++iCrater)
        {
            // Rejected random positions are not retried, so fewer than count craters may spawn.
            var pos = Random.onUnitSphere * PlanetMarker.Radius;
            if(CraterManager.Instance.IsPositionOkForCrater(pos))
            {
                CraterManager.Instance.PrepareCrater(pos);
                // Waits half a second after preparing, and SpawnCrater then adds CraterManager's
                // own spawn delay on top.
                yield return new WaitForSeconds(0.5f);
                CraterManager.Instance.SpawnCrater(pos);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        LevelGenerationSetup.Generating = true;
    }
}
