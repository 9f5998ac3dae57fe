/*
 * Plans and places craters on the planet mesh in two steps. PrepareCrater creates a CraterHandler
 * for each position, and the handler searches for the mesh vertices the crater covers over several
 * frames; SpawnCrater then places that prepared crater after a delay. Placing a crater recolors
 * those vertices, records the position, clears nearby colliders and spawn points, blocks
 * pathfinding and adds a trigger sphere and an enemy sphere collider. Handlers write back into
 * this manager's shared state through the singleton. Every call must pass the exact position used
 * to prepare, because positions are dictionary keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInspector;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

using THUtils;

public class CraterManager : Singleton<CraterManager>
{
    [SerializeField]
    private float _craterSpawnDelay = 0.3f;
    public float CraterRadius = 26f;

    /// <summary>
    /// Counts vertices whose red channel was above 128 before a crater recolored them, and
    /// DoPlaceCrater can also overwrite the count directly.
    /// </summary>
    public int DestroyedVerts;

    public event Action<Collider> CraterEnemyColliderAdded;
    public event Action OnCraterSpawned;

    private Mesh _mesh;
    private int _vertexCount;

    private readonly List<Collider> _activeCraterEnemyCollider = new List<Collider>();
    public List<Collider> ActiveCraterEnemyCollider
    {
        get { return _activeCraterEnemyCollider; }
    }

    /// <summary>
    /// Keyed by exact crater position. Entries stay after the crater is placed, and only
    /// CancelCrater removes them.
    /// </summary>
    private Dictionary<Vector3, CraterHandler> _craterPreparations;
    /// <summary>
    /// Delayed spawn callbacks set this flag and LateUpdate clears it, so OnCraterSpawned fires at
    /// most once per frame, however many craters were placed in that frame.
    /// </summary>
    private bool _didSpawnCraters;
    private readonly List<SpecialDestructible> _specialDestructibleCraters = new List<SpecialDestructible>();

    [Inspect]
    public float DestroyedPlanetArea
    {
        get { return ((float)DestroyedVerts / _vertexCount); }
    }

    public List<Vector3> GetPlanetVertices
    {
        get { return new List<Vector3>(_mesh.vertices); }
    }

    public List<Vector3> CraterPositions { get; private set; }

    public float CraterSpawnDelay
    {
        get { return _craterSpawnDelay; }
    }

    protected override void Awake()
    {
        base.Awake();
        // Reading MeshFilter.mesh gives this object its own mesh instance, and every CraterHandler
        // recolors that instance.
        _mesh = GetComponent<MeshFilter>().mesh;
        _vertexCount = _mesh.vertexCount;

        _craterPreparations = new Dictionary<Vector3, CraterHandler>(50);
        CraterPositions = new List<Vector3>();
    }

    public void LateUpdate()
    {
        if(_didSpawnCraters && OnCraterSpawned != null)
            OnCraterSpawned();

        _didSpawnCraters = false;
    }

    public void AddSpecialDestructibleCrater(SpecialDestructible destructible)
    {
        // Null entries are added too, so the indices used by CreateSpecialDestructibleCrater
        // follow registration order including nulls. Only non-null entries get a prepared crater.
        _specialDestructibleCraters.Add(destructible);

        if(destructible != null)
            PrepareCrater(destructible.CraterPosition);
    }

    /// <summary>
    /// The crater at the destructible's position must already be prepared. After Unity destroys the
    /// GameObject, the list entry compares equal to null, so the position checks skip it from then
    /// on.
    /// </summary>
    public void CreateSpecialDestructibleCrater(int index)
    {
        SpawnCrater(_specialDestructibleCraters[index].CraterPosition);
        Destroy(_specialDestructibleCraters[index].gameObject);
    }
    
    public void PrepareCrater(Vector3 position)
    {
        if(_craterPreparations.ContainsKey(position)) return;

        var handler = new CraterHandler(position, CraterRadius, _mesh);
        _craterPreparations.Add(position, handler);
    }

    public void DestroyEnvironment(Vector3 position)
    {
        if(!_craterPreparations.ContainsKey(position))
        {
            Debug.LogError("Crater was not prepared. Use PrepareCrater() first");
            return;
        }

        StartCoroutine(_craterPreparations[position].DestroyEnvironment());
    }

    public void SpawnCrater(Vector3 position, bool canDestroyPlanet = false)
    {
        if(!_craterPreparations.ContainsKey(position))
        {
            Debug.LogError("Crater was not prepared. Use PrepareCrater() first");
            return;
        }

        // Placement runs after _craterSpawnDelay seconds (0.3 by default), and PlaceCrater may
        // wait longer until the vertex search has finished.
        this.DelayExec(_craterSpawnDelay, () =>
        {
            _craterPreparations[position].PlaceCrater(canDestroyPlanet);

            _didSpawnCraters = true;
        });
    }

    public void CancelCrater(Vector3 position)
    {
        // Only drops the preparation; a crater that is already placed keeps its recolored
        // vertices, its colliders and its CraterPositions entry.
        _craterPreparations.Remove(position);
    }

    public void RegisterCraterEnemyCollider(Collider col)
    {
        ActiveCraterEnemyCollider.Add(col);
        OnCraterEnemyColliderAdded(col);
    }

    /// <summary>
    /// Checks placed craters and, unless ignored, non-null special destructibles. A crater that is
    /// prepared but not yet placed is not in CraterPositions, so it is not checked.
    /// </summary>
    public bool IsPositionOkForCrater(Vector3 potentialCraterPosition, bool ignoreSpecialDestructibles = false)
    {
        for(int i = 0; i < CraterPositions.Count; ++i)
        {
            var iCraterPos = CraterPositions[i];

            if(AreCratersTooClose(iCraterPos, potentialCraterPosition))
                return false;
        }

        if(!ignoreSpecialDestructibles && _specialDestructibleCraters != null)
        {
            for(var i = 0; i < _specialDestructibleCraters.Count; ++i)
            {
                var destructible = _specialDestructibleCraters[i];
                if(destructible == null) continue;

                var iCraterPos = destructible.CraterPosition;

                if(AreCratersTooClose(iCraterPos, potentialCraterPosition))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// On failure this reports the nearest candidate by plain distance, which need not be the one
    /// AreCratersTooClose flagged. On success it reports Vector3.zero.
    /// </summary>
    public bool IsPositionOkForCrater(Vector3 potentialCraterPosition, out Vector3 blockingCraterPosition, bool ignoreSpecialDestructibles = false)
    {
        var isOk = IsPositionOkForCrater(potentialCraterPosition, ignoreSpecialDestructibles);

        blockingCraterPosition = Vector3.zero;
        if(!isOk)
        {
            var nearestDist = float.MaxValue;
            // The special destructible craters that the check counted are candidates too.
            var craterPositions = ignoreSpecialDestructibles || _specialDestructibleCraters == null ? CraterPositions
                : CraterPositions.Concat(_specialDestructibleCraters.Where(d => d != null).Select(d => d.CraterPosition)).ToList();

            for(int i = 0; i < craterPositions.Count; ++i)
            {
                var iCraterPos = craterPositions[i];

                var dist = Vector3.Distance(iCraterPos, potentialCraterPosition);
                if(dist < nearestDist)
                {
                    blockingCraterPosition = iCraterPos;
                    nearestDist = dist;
                }
            }
        }

        return isOk;
    }

    public bool IsPositionInCrater(Vector3 position)
    {
        for(int i = 0; i < CraterPositions.Count; ++i)
        {
            var iCraterPos = CraterPositions[i];
            var dist = Vector3.Distance(iCraterPos, position);

            if(dist < CraterRadius)
                return true;
        }

        return false;
    }

    public bool AreCratersTooClose(Vector3 craterA, Vector3 craterB)
    {
        // True only when the distance is within 0.6 radii of two radii. With CraterRadius 26 that
        // means strictly between 36.4 and 67.6, so distances below 36.4 or above 67.6 both return
        // false.
        return Mathf.Abs(Vector3.Distance(craterA, craterB) - CraterRadius * 2) < (CraterRadius * 0.6f);
    }

    public void SpawnCraterInstant(Vector3 position)
    {
        // Projects the point onto the sphere of radius PlanetMarker.Radius, so the prepare and
        // spawn calls share one key. The crater still appears only after the spawn delay and the
        // vertex search.
        position = position.normalized * PlanetMarker.Radius;
        PrepareCrater(position);
        SpawnCrater(position, false);
    }

    protected virtual void OnCraterEnemyColliderAdded(Collider obj)
    {
        var handler = CraterEnemyColliderAdded;
        if(handler != null)
            handler(obj);
    }
}

public class CraterHandler
{
    public const float Border = 0f;

    public readonly Vector3 Position;
    public readonly float Radius;

    public int[] AffectedVertices;

    private readonly Mesh _targetMesh;
    private Collider[] _colliders = new Collider[100];

    public CraterHandler(Vector3 position, float radius, Mesh planetMesh)
    {
        Position = position;
        Radius = radius;
        _targetMesh = planetMesh;
        // The vertex search starts immediately, so AffectedVertices stays null until it finishes.
        Singleton<CraterManager>.Instance.StartCoroutine(
            PrepareVertices(planetMesh));
    }

    public void PlaceCrater(bool canDestroyPlanet)
    {
        // Waits until PrepareVertices has assigned AffectedVertices, using the manager's
        // DelayUntil helper.
        if(AffectedVertices == null)
        {
            Singleton<CraterManager>.Instance.DelayUntil(() => AffectedVertices != null,
                () => DoPlaceCrater(canDestroyPlanet));
        }
        else
        {
            DoPlaceCrater(canDestroyPlanet);
        }
    }

    public IEnumerator DestroyEnvironment()
    {
        // Destroy colliders
        var colliderCount = Physics.OverlapSphereNonAlloc(Position, Radius + 5f,
            _colliders,
            LayerMask.GetMask("CollisionObjects", "Destroyable"),
            QueryTriggerInteraction.Collide);
        var destructibleMarkersToDestroy = new List<DestructibleMarker>();

        // Searches within Radius + 5 of the center, the same margin as the pathfinding blocker.
        // Each collider under a DestructibleMarker is removed from pathfinding, and each marker is
        // collected only once even if several of its colliders were hit.
        for(var i = 0; i < colliderCount; i++)
        {
            var collider = _colliders[i];

            var marker = collider.GetComponentInParent<DestructibleMarker>();
            if(marker != null)
            {
                if(!destructibleMarkersToDestroy.Contains(marker))
                {
                    destructibleMarkersToDestroy.Add(marker);
                }

                PathFindingManager.Instance.DestroyCollider(collider);
            }
        }
        yield return null;

        for(var i = 0; i < destructibleMarkersToDestroy.Count; i++)
        {
            Object.Destroy(destructibleMarkersToDestroy[i].gameObject);
        }

        yield return null;

        yield return null;
        colliderCount = Physics.OverlapSphereNonAlloc(Position, Radius + 5f,
            _colliders,
            LayerMask.GetMask("EnemySpawnPoint"),
            QueryTriggerInteraction.Collide);

        for(var i = 0; i < colliderCount; i++)
        {
            var collider = _colliders[i];
            Object.Destroy(collider.gameObject);
        }
    }

    private IEnumerator PrepareVertices(Mesh planetMesh)
    {

        var indices = new List<int>();
        // Dividing by PlanetMarker.Radius brings the center and radius to the scale of the raw
        // mesh vertices, which are compared without any transform.
        var normalizedPosition = Position / PlanetMarker.Radius;
        var normalizedRadius = Radius / PlanetMarker.Radius;

        var vertices = planetMesh.vertices;

        for(int i = 0; i < vertices.Length; ++i)
        {
            if(Vector3.Distance(vertices[i], normalizedPosition) < normalizedRadius)
            {
                indices.Add(i);
            }

            // Yields after every 200 vertices. With 1000 vertices it pauses five times, so
            // AffectedVertices is assigned on the fifth frame after the constructor.
            if(i % 200 == 199)
            {
                yield return null;
            }
        }

        AffectedVertices = indices.ToArray();
    }

    private void DoPlaceCrater(bool canDestroyPlanet)
    {
        Singleton<CraterManager>.Instance.CraterPositions.Add(Position);

        // Mesh.colors32 returns a copy, so the edits reach the mesh only through the assignment
        // below.
        var planetColors = _targetMesh.colors32;

        for(var i = 0; i < AffectedVertices.Length; i++)
        {
            var index = AffectedVertices[i];
            // Recoloring sets red to 0, so a vertex covered by a later crater is not counted
            // again.
            if(planetColors[index].r > 128)
                Singleton<CraterManager>.Instance.DestroyedVerts++;

            planetColors[index] = new Color32(0, 255, 0, 255);
        }

        // When stability is used up and this crater may not destroy the planet, the count is set
        // to three below ceil(GameOverAfterDestroyedPercentage / 100 * vertexCount). For example,
        // 50 percent of 1000 vertices gives 497.
        if(Singleton<WaveManager>.Instance != null && !canDestroyPlanet && Singleton<WaveManager>.Instance.PlanetStabilityLeft <= 0)
            Singleton<CraterManager>.Instance.DestroyedVerts = Mathf.CeilToInt(Singleton<WaveManager>.Instance.GameOverAfterDestroyedPercentage / 100f * _targetMesh.vertexCount) - 3;

        _targetMesh.colors32 = planetColors;

        Singleton<CraterManager>.Instance.StartCoroutine(DestroyEnvironment());

        var blockerRequest = new BlockerRequest(Position, Radius + 5, LayerMask.GetMask("Craters"), BlockerRequest.Operation.Add);
        PathFindingManager.Instance.ScheduleRequest(blockerRequest);

        var craterTrigger = new GameObject("CraterTrigger");
        craterTrigger.transform.position = Position;
        // LookRotation points the forward axis along Position, and the 90 degree turn about X maps
        // the local up axis onto it, so the trigger's up axis points away from the world origin.
        craterTrigger.transform.rotation = Quaternion.LookRotation(Position) * Quaternion.Euler(90f, 0f, 0f);
        craterTrigger.transform.SetParent(Singleton<PlanetMarker>.Instance.transform);

        craterTrigger.layer = (int)THLayers.Craters;
        var sphere = craterTrigger.AddComponent<SphereCollider>();
        // The trigger is 2 units smaller than the crater radius, while the solid enemy collider
        // below uses the full radius.
        sphere.radius = Radius - 2;
        sphere.isTrigger = true;

        CraterSetup.Instance.SpawnCraterDecals(sphere.transform);

        var craterEnemyCollider = new GameObject("CraterEnemyCollider");
        craterEnemyCollider.transform.position = Position;
        craterEnemyCollider.transform.SetParent(Singleton<PlanetMarker>.Instance.transform);
        craterEnemyCollider.layer = LayerMask.NameToLayer("EnemyCollision");

        var enemyColliderSphere = craterEnemyCollider.AddComponent<SphereCollider>();
        sphere = enemyColliderSphere;
        sphere.radius = Radius;
        sphere.isTrigger = false;
        Singleton<CraterManager>.Instance.RegisterCraterEnemyCollider(enemyColliderSphere);
    }
}
