/*
 * Shows one subset of a structure asset as a mesh, swapping in the mesh for the current
 * destruction state and starting particles for newly destroyed parts. Initialize must run before
 * OnPartsDestroyed, because OnPartsDestroyed reads the asset and subset index it stores.
 */
using UnityEngine;
public class LevelStructureMeshRenderer : MonoBehaviour
{
    [SerializeField] private MeshFilter _filter;
    [SerializeField]
    private Renderer _renderer;

    private bool _isSmallFiller;
    private int _subsetIndex;
    private LevelStructureAsset _structureAsset;
    private LevelStructure.DestructionParticles _destructionParticleMask;

    private Vector3[] _boundVertices = new Vector3[0];

    private void Start()
    {
        // Small fillers keep the batch material Setup gave them; all others get the standard
        // structure material again.
        if (_isSmallFiller) return;
        _renderer.material = THUtils.ScriptableSingleton<MaterialSettings>.Instance.LevelStructureMaterial;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1,1,1,.4f);
        foreach (Vector3 boundVertex in _boundVertices)
        {
            Gizmos.DrawSphere(boundVertex,2);
        }
    }

    public void Setup(bool isSmallFiller)
    {
        _isSmallFiller = isSmallFiller;
        // Small fillers get the batch material, which Start keeps.
        _renderer.material = isSmallFiller ? THUtils.ScriptableSingleton<MaterialSettings>.Instance.LevelStructureBatchMaterial : THUtils.ScriptableSingleton<MaterialSettings>.Instance.LevelStructureMaterial;
    }

    public void OnPartsDestroyed(bool[] destructiblesState, bool[] destroyedParts)
    {
        Mesh mesh = _structureAsset.GetMesh(destructiblesState, _subsetIndex);
        // No mesh for this state hides the renderer rather than drawing a stale mesh.
        if (mesh == null)
        {
            _filter.mesh = null;
            _renderer.enabled = false;
        }
        else
        {
            // Stores the mesh bounds' corner points, drawn as gizmos when selected.
            _boundVertices = PlanetCullingUtility.BoundsToVector3(mesh.bounds, transform);
            _filter.mesh = mesh;
            _renderer.enabled = true;
        }

        // The same lookup, using only the parts that just went from intact to destroyed, gives the
        // emission shape; a null result means no particles are spawned.
        Mesh destroyParticleMesh = _structureAsset.GetMesh(destroyedParts, _subsetIndex);
        if (destroyParticleMesh != null)
        {
            LevelStructureManager.Instance.SpawnDestructionParticles(transform, destroyParticleMesh, _destructionParticleMask);
        }
    }

    public void Initialize(LevelStructureAsset structureAsset, int subsetIndex, LevelStructure.DestructionParticles destructionParticles)
    {
        _destructionParticleMask = destructionParticles;
        _structureAsset = structureAsset;
        _subsetIndex = subsetIndex;
    }
}
