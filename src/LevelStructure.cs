using System;

using System.Collections.Generic;
using System.Linq;
using AdvancedInspector;
using UnityEngine;

/// <summary>
/// Placed structure; when a structure asset is set, its child meshes are swapped for pooled
/// renderers that pick meshes by which destructible parts remain.
/// </summary>
public class LevelStructure : MonoBehaviour
{
    [Flags]
    public enum DestructionParticles
    {
        Rocks = 1 << 0,
        Temple = 1 << 1,
        Plants = 1 << 2,
    }

    // Regular variables
    /// <summary>
    /// Structures asset, only used if not null, if this is that case, remove all childs from this!
    /// The instance will load the meshes from the asset and generate the meshes and set the correct
    /// subsetIndexes. The first subset will be the small fillers, which will be visualized with hardware instancing
    /// </summary>
    [SerializeField] private LevelStructureAsset _structureAsset;

    /// <summary>
    /// Sphere colliders blocking the placement of other structures.
    /// The surface of the structure will be ~ sum(sphereCollider.Radius * sphereCollider.Radius * PI)
    /// </summary>
    [SerializeField] private SphereCollider[] _placementBlocker;

    [SerializeField] private Transform _placementObject;

    private List<Mesh> _currentMeshes;
    private List<LevelStructureMeshRenderer> _meshRendererInstances;
    /// <summary>
    /// Flags choosing which debris particle systems play on destruction.
    /// </summary>
    [SerializeField, EnumAttribute(true)] private DestructionParticles _destructionParticleMask = DestructionParticles.Rocks | DestructionParticles.Temple;
    private Dictionary<DestructibleMarker, bool> _destructibleMarkers;
    private bool[] _lastDestructiblePartsState;
    private bool _needsMeshRefresh;

    private bool _initialized;

    /// <summary>
    /// If the structures use an asset, else it will return false
    /// </summary>
    public bool IsSmallFiller
    {
        // False when no asset is set.
        get { return UseOptimization && _structureAsset.IsSmallFiller; }
    }

    /// <summary>
    /// How many placement blockers does this specific structure has?
    /// </summary>
    public int PlacementBlockerCount
    {
        get
        {
            return PlacementBlockers.Length;
        }
    }

    public Transform PlacementObject
    {
        get { return _placementObject; }
    }

    /// <summary>
    /// How much surface does this structure occupy?
    /// </summary>
    public float Surface
    {
        // Sum of blocker circle areas, e.g. radii 2 and 3 give PI*(4+9) ≈ 40.8.
        get
        {
            float surface = 0;
            for (int i = 0; i < PlacementBlockers.Length; i++)
            {
                SphereCollider sphereCollider = PlacementBlockers[i];
                surface += Mathf.PI * (sphereCollider.radius * sphereCollider.radius);
            }

            return surface;
        }
    }

    /// <summary>
    /// True if the structure asset is not null
    /// </summary>
    private bool UseOptimization
    {
        get { return _structureAsset != null; }
    }

    /// <summary>
    /// Here the placementBlocker are defined. 
    /// </summary>
    public SphereCollider[] PlacementBlockers
    {
        get
        {
            return _placementBlocker;
        }
    }

    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Runs once, either from placement or from Start; without a structure asset it does nothing.
    /// </summary>
    public void Initialize()
    {
        if (UseOptimization && !_initialized)
        {
            _initialized = true;
            //////////////////////////////////////////////
            //  Initialize the structureAsset
            /////////////////////////////////////////////

            // Store what destructible parts are currently disabled or enabled
            _destructibleMarkers = new Dictionary<DestructibleMarker, bool>();
            // Every marker starts intact; the insertion order gives each part's bit position used
            // by the asset.
            foreach (DestructibleMarker destructibleMarker in GetComponentsInChildren<DestructibleMarker>())
            {
                _destructibleMarkers[destructibleMarker] = true;
            }

            // Destroy all destructible and child components, which are replaced by the meshes and the flags
            foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>())
            {
                // Destroy is deferred to the end of the frame, so the original renderers still
                // exist while this method runs.
                Destroy(renderer);
            }
            foreach (MeshFilter meshFilter in GetComponentsInChildren<MeshFilter>())
            {
                Destroy(meshFilter);
            }

            // Create the required number of meshRenderers (one for each substructure)
            _meshRendererInstances = new List<LevelStructureMeshRenderer>(_structureAsset.SubsetCount);
            // One renderer per subset, each later showing the mesh for its own parts.
            for (int i = 0; i < _structureAsset.SubsetCount; i++)
            {
                // Setup the informations for the given structure asset
                LevelStructureMeshRenderer meshRenderer = LevelStructureManager.Instance.SpawnMeshHolder(transform, PlacementObject, IsSmallFiller);
                meshRenderer.Initialize(_structureAsset, i, _destructionParticleMask);

                // Store it if we need to refresh the mesh
                _meshRendererInstances.Add(meshRenderer);
            }

            // Refresh the mesh
            RefreshCorrectMesh();
        }
    }

    public Vector3 GetPlacementBlockerPosition(int index)
    {
        SphereCollider blocker = PlacementBlockers != null ? PlacementBlockers[index] : null;
        if (PlacementBlockers == null)
        {
            blocker = GetComponent<SphereCollider>();
        }

        Vector3 center = blocker.transform.TransformDirection(blocker.center);
        return blocker.transform.position + center;
    }

    public float GetPlacementBlockerRadius(int index)
    {
        return PlacementBlockers[index].radius;
    }

    /// <summary>
    /// Only flags a refresh, so several parts destroyed in one frame cause a single mesh swap in
    /// LateUpdate.
    /// </summary>
    public void OnDestroyPart(DestructibleMarker destructibleMarker)
    {
        if (UseOptimization)
        {
            _destructibleMarkers[destructibleMarker] = false;
            _needsMeshRefresh = true;
        }
    }

    [Inspect]
    private void CollectPlacementBlockers()
    {
    }

    [Inspect]
    private void CreatePlacementObject()
    {
    }

    private void LateUpdate()
    {
        if (_needsMeshRefresh)
        {
            RefreshCorrectMesh();
            _needsMeshRefresh = false;
        }
    }

    [Inspect]
    private void RefreshCorrectMesh()
    {
        // Relies on dictionary value order matching the order the markers were added.
        bool[] destructiblePartsState = _destructibleMarkers.Values.ToArray();


        if (UseOptimization)
        {
            // Now check where one of the formerly true it false and in last frame true
            bool[] destroyedPartsState = new bool[destructiblePartsState.Length];
            for (int i = 0; i < destroyedPartsState.Length; i++)
            {
                // A part counts as just destroyed only if it was intact on the previous refresh;
                // on the first refresh nothing counts.
                destroyedPartsState[i] = !destructiblePartsState[i] && _lastDestructiblePartsState != null && _lastDestructiblePartsState[i];
            }

            for (int i = 0; i < _meshRendererInstances.Count; i++)
            {
                _meshRendererInstances[i].OnPartsDestroyed(destructiblePartsState, destroyedPartsState);
            }
        }

        _lastDestructiblePartsState = destructiblePartsState;
    }
}
