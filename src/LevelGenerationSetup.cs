/*
 * Builds a level on a spherical planet by instancing structure prefabs at the planet's vertices,
 * and runs as a coroutine. DoLevelGeneration clears old geometry and turns the vertices into spawn
 * points. It then places one big structure, a blocker at the player, the special destructibles,
 * the regular structures and the small fillers, each at the spot TryFindPosition picks. After
 * every placement, PlaceStructure lowers each spawn point's free distance, so later searches avoid
 * occupied ground. A surface-area budget ends the regular and filler passes, and the run ends by
 * batching fillers, baking collision layers into the pathfinding grid and calling the callback.
 */
using THUtils;
using System.Collections.Generic;
using System;
using UnityEngine;
using ProceduralToolkit;
using System.Collections;
using System.Linq;

public class LevelGenerationSetup : ScriptableSingleton<LevelGenerationSetup>
{
    [SerializeField]
    private List<LevelStructure> _bigStructures;

    [SerializeField]
    private List<LevelStructure> _smallStructures;

    [SerializeField]
    private List<LevelStructure> _specialDestructibles;

    [SerializeField]
    private List<SmallFiller> _smallFillers;

    [SerializeField]
    private LevelStructure _playerBlocker;

    [SerializeField]
    private bool _debugNoRandom;

    [SerializeField]
    private int _maxSmallFillersAmount = 30;

    /// <summary>
    /// Fraction of the full sphere area (4πr²) that placed structures may use up before the regular
    /// and filler passes stop.
    /// </summary>
    [SerializeField]
    private float _surfaceOccupationAmount = 0.7f;

    [SerializeField]
    private int _maxLevelStructures = 12;

    /// <summary>
    /// Starts true and is set false only as the final step of DoLevelGeneration.
    /// </summary>
    public static bool Generating = true;


    /// <summary>
    /// Shared by DoLevelGeneration, TryFindPosition and PlaceStructure, and rebuilt each run; it
    /// must be filled before either helper is called.
    /// </summary>
    private List<SpawnPoint> _spawnPoints;

    public List<LevelStructure> BigStructuresPrefabs
    {
        get { return _bigStructures; }
    }

    public LevelStructure PlayerBlocker
    {
        get { return _playerBlocker; }
    }

    public List<SmallFiller> SmallFillers
    {
        get { return _smallFillers; }
    }

    public List<LevelStructure> SmallStructurePrefabs
    {
        get { return _smallStructures; }
    }

    public List<LevelStructure> SpecialDestructibleLevelStructures
    {
        get
        {
            return _specialDestructibles;
        }
    }

    public IEnumerator DoLevelGeneration(Transform levelGeometryRoot, Action action)
    {
        PathFindingManager.Instance.InitializeAndClear();

        // ToList snapshots the children before any is destroyed, so the loop does not walk a
        // hierarchy it is changing; DestroyImmediate removes them at once rather than at frame
        // end.
        foreach (Transform child in levelGeometryRoot.transform.Cast<Transform>().ToList())
        {
            DestroyImmediate(child.gameObject);
        }

        _spawnPoints =
            CraterManager.Instance.GetPlanetVertices
                .Select(o => new SpawnPoint(o * PlanetMarker.Radius))
                .ToList();

        // PlaceStructure normalizes the negated player position, so the big structure lands on the
        // side of the planet opposite the player, seen from the origin.
        SpawnBigStructure(levelGeometryRoot);
        // The blocker sits at the player's position and shrinks the free distance of nearby spawn
        // points, which keeps later structures away from the player.
        PlaceStructure(_playerBlocker.transform, Singleton<PhysicsPlayer>.Instance.transform.position,
            levelGeometryRoot);

        // Example: a radius of 100 and an occupation of 0.7 give 4·π·10000·0.7 ≈ 87965 units of
        // area.
        float surfaceAreaBudget = 4f * Mathf.PI * Mathf.Pow(PlanetMarker.Radius, 2) * _surfaceOccupationAmount;
        Debug.Log(surfaceAreaBudget);

        // Seeding happens after the big structure and the blocker are placed, so those two still
        // use unseeded random values.
        if (_debugNoRandom)
        {
            UnityEngine.Random.InitState(0);
        }

        // Works on a copy so the serialized list stays intact; whatever is not taken here joins
        // the regular pool below.
        List<LevelStructure> specialDestructibles = new List<LevelStructure>(_specialDestructibles);
        for (int i = 0; i < Singleton<WaveManager>.Instance.SpecialDestructibleEventCount; i++)
        {
            // A null entry is still added, so the crater list gets exactly one entry per event, in
            // event order.
            if (!Singleton<WaveManager>.Instance.SpecialDestructibleEventNeedsDestroyable(i))
            {
                CraterManager.Instance.AddSpecialDestructibleCrater(null);
                continue;
            }
            LevelStructure structure = specialDestructibles.PopRandom();
            Vector3 spawnPosition;
            // Find a random position for the destructible
            if (TryFindPosition(structure, out spawnPosition))
            {
                Transform placedStructure = PlaceStructure(structure.transform, spawnPosition, levelGeometryRoot);
                SpecialDestructible specialDestructible = placedStructure.GetComponent<SpecialDestructible>();
                specialDestructible.Init();
                Debug.Log("Placing Special # " + i + " (" + structure.name + "); Pos: " + specialDestructible.CraterPosition);

                CraterManager.Instance.AddSpecialDestructibleCrater(specialDestructible);
                Singleton<WaveManager>.Instance.SetSpecialWaveDestructiblePosition(i, specialDestructible.CraterPosition);

                surfaceAreaBudget -= structure.Surface;

                // Child marker at the crater position: a 30-unit sphere collider on the
                // NoBombSpawning layer that moves with the placed structure.
                GameObject gameObject = new GameObject("NoBombSpawn");
                gameObject.transform.parent = placedStructure;
                gameObject.transform.position = specialDestructible.CraterPosition;
                SphereCollider sphereCollider = gameObject.AddComponent<SphereCollider>();
                sphereCollider.radius = 30;
                gameObject.layer = LayerMask.NameToLayer("NoBombSpawning");
            }
            else
            {
                CraterManager.Instance.AddSpecialDestructibleCrater(null);
            }
        }

        // Now place the rest of the structures on the map.
        List<LevelStructure> structuresToSpawn = new List<LevelStructure>(_smallStructures);
        structuresToSpawn.AddRange(specialDestructibles);
        // Each pass takes a random structure out of the pool; structures with no free spot are
        // skipped and do not use up the budget.
        for (int i = 0; i < _maxLevelStructures - 1 && i < structuresToSpawn.Count; i++)
        {
            LevelStructure structure = structuresToSpawn.PopRandom();

            Vector3 spawnPosition;
            // Find a random position for the destructible
            if (TryFindPosition(structure, out spawnPosition))
            {
                PlaceStructure(structure.transform, spawnPosition, levelGeometryRoot);
                surfaceAreaBudget -= structure.Surface;

                // The budget is checked after placing, so the structure that drives it below zero
                // is still kept.
                if (surfaceAreaBudget < 0f)
                {
                    break;
                }
            }
        }

        // Create an empty object for placing small batchable stuff under
        Transform smallFillerParent = new GameObject("SmallFillers").transform;
        smallFillerParent.parent = levelGeometryRoot;

        // Generate a small Filler prefab List based on the preset probabilities
        Dictionary<LevelStructure, int> smallFillersCount = new Dictionary<LevelStructure, int>();
        List<SmallFiller> availableSmallFillers = new List<SmallFiller>(SmallFillers);
        List<LevelStructure> selectedSmallFillers = new List<LevelStructure>();

        // Draws fillers uniformly from the available entries, making up to _maxSmallFillersAmount
        // picks, and stops early once every entry has hit its duplicate limit.
        for (int i = 0; i < _maxSmallFillersAmount; i++)
        {
            // No more small fillers available
            if (availableSmallFillers.Count == 0)
            {
                break;
            }

            // Select some random filler
            SmallFiller smallFiller = availableSmallFillers.GetRandom();
            LevelStructure structure = smallFiller.LevelStructure;

            // And see if there spawning is now forbidden
            if (!smallFillersCount.ContainsKey(structure))
            {
                smallFillersCount.Add(structure, 0);
            }

            smallFillersCount[structure]++;
            // Counts are kept per structure, so entries that share a structure share one count;
            // with MaxDuplicates 3, the third pick removes the entry.
            if (smallFillersCount[structure] == smallFiller.MaxDuplicates)
            {
                availableSmallFillers.Remove(smallFiller);
            }

            selectedSmallFillers.Add(structure);
        }

        for (int i = 0; i < selectedSmallFillers.Count; i++)
        {
            LevelStructure structure = selectedSmallFillers[i];

            Vector3 spawnPosition;
            if (TryFindPosition(structure, out spawnPosition))
            {
                PlaceStructure(structure.transform, spawnPosition, smallFillerParent);
                surfaceAreaBudget -= structure.Surface;

                // The budget carries over from earlier passes; if it is already negative, the
                // first filler that fits is placed and then the loop ends.
                if (surfaceAreaBudget < 0f)
                {
                    break;
                }
            }
        }

        // Combines the filler instances under this one parent for static batching, which is why
        // they are kept apart from the other structures.
        StaticBatchingUtility.Combine(smallFillerParent.gameObject);

        // Waits one frame before the pathfinding grid bakes the collision layers from the new
        // geometry.
        yield return null;

        PathFindingManager.Instance.BakeCollisionMaskIntoGrid(LayerMask.NameToLayer("CollisionObjects"),
            LayerMask.GetMask("CollisionObjects"), 3);
        yield return null;

        PathFindingManager.Instance.BakeCollisionMaskIntoGrid(LayerMask.NameToLayer("BossBombBlocker"),
            LayerMask.GetMask("BossBombBlocker"), 12);

        // The caller's callback runs after both bakes, one frame before Generating is cleared.
        if (action != null)
        {
            action();
        }
        yield return null;

        Generating = false;
    }

    /// <summary>
    /// Starts at a random spawn point and walks forward through the whole list, wrapping around,
    /// until a point's free distance exceeds the radius of the structure's first placement blocker.
    /// It returns false after one full lap with no fit.
    /// </summary>
    private bool TryFindPosition(LevelStructure structure, out Vector3 spawnPosition)
    {
        int spawnIndex = UnityEngine.Random.Range(0, _spawnPoints.Count);
        int startSpawnIndex = spawnIndex;
        float surfaceNeeded = structure.GetPlacementBlockerRadius(0);
        do
        {
            if (surfaceNeeded < _spawnPoints[spawnIndex].FreeDistance)
            {
                spawnPosition = _spawnPoints[spawnIndex].Position;
                return true;
            }

            // Wraps to the start; with 5 points, index 4 moves to 0, and the loop ends on coming
            // back to the start index.
            spawnIndex = ++spawnIndex % _spawnPoints.Count;
        } while (spawnIndex != startSpawnIndex);

        spawnPosition = Vector3.zero;
        Debug.Log("No more space! - " + surfaceNeeded + " - " + structure.name);

        return false;
    }

    private void SpawnBigStructure(Transform levelGeometryRoot)
    {
        if (BigStructuresPrefabs.Count == 0)
            return;

        LevelStructure structure = BigStructuresPrefabs.GetRandom();
        PlaceStructure(structure.transform, -Singleton<PhysicsPlayer>.Instance.transform.position, levelGeometryRoot);
    }

    /// <summary>
    /// Projects the position onto the planet surface, instantiates the prefab under the given root,
    /// orients it, then updates every spawn point's free distance before initializing the
    /// structure.
    /// </summary>
    private Transform PlaceStructure(Transform selectedStructure, Vector3 spawnPosition, Transform levelGeometryRoot)
    {
        // First align the position on the surface of the mesh
        spawnPosition = spawnPosition.normalized * PlanetMarker.Radius;

        // Instantiate a new structure instance
        Transform structureInstance = Instantiate(selectedStructure);
        structureInstance.parent = levelGeometryRoot;

        LevelStructure levelStructure = structureInstance.GetComponent<LevelStructure>();

        // Now translate the parent object to the position as well.
        levelStructure.PlacementObject.position = spawnPosition;
        // Looking at twice the surface point points the placement object's forward axis outward
        // from the origin; the random up vector gives a random turn around that axis.
        levelStructure.PlacementObject.LookAt(spawnPosition*2,UnityEngine.Random.onUnitSphere);

        // Gather some infos about the radiusSizes
        for (int i = 0; i < _spawnPoints.Count; i++)
        {
            // SpawnPoint is a class, so changing this reference updates the entry stored in
            // _spawnPoints.
            SpawnPoint spawnPoint = _spawnPoints[i];

            // Get the closest distance of the structure to any of it's colliders
            for (int j = 0; j < levelStructure.PlacementBlockerCount; j++)
            {
                // Distance from the point to the blocker sphere's surface; it is negative for
                // points inside a blocker, and the smallest value over all blockers and placements
                // is kept.
                float distance = Vector3.Distance(spawnPoint.Position, levelStructure.GetPlacementBlockerPosition(j)) -
                                 levelStructure.GetPlacementBlockerRadius(j);

                if (distance < spawnPoint.FreeDistance)
                {
                    spawnPoint.FreeDistance = distance;
                }
            }
        }

        // For asset-backed structures, Initialize sets an initialized flag, so its later call from
        // Start does nothing more.
        levelStructure.Initialize();

        return structureInstance;
    }

    [Serializable]
    public class SmallFiller
    {
        public LevelStructure LevelStructure;
        public int MaxDuplicates = 3;
    }

    /// <summary>
    /// Spawn point on the planet surface; FreeDistance starts at float.MaxValue, so it is free
    /// until a placement shrinks it.
    /// </summary>
    private class SpawnPoint
    {
        public float FreeDistance = float.MaxValue;
        public Vector3 Position;

        public SpawnPoint(Vector3 position)
        {
            Position = position;
        }
    }

    [Serializable]
    class SpecialDestructibles
    {
        public List<LevelStructure> RandomElements = new List<LevelStructure>();
    }
}
