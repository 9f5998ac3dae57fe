/*
 * Shared settings asset that spawns mesh-holder renderers for level structures and pooled
 * destruction particles, and builds combined meshes from structure instances.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using AdvancedInspector;
using UnityEngine;

public class LevelStructureManager : THUtils.ScriptableSingleton<LevelStructureManager>
{
    [SerializeField] private LevelStructureMeshRenderer _meshHolderPrefab;

    [SerializeField]
    private Material _environmentMaterial;

    public LevelStructureMeshRenderer SpawnMeshHolder(Transform parent, Transform placementObject, bool isSmallFiller)
    {
        // The holder is parented to the structure and copies the placement object's local pose, so
        // it lines up with the placement object when both share that parent.
        LevelStructureMeshRenderer meshRenderer = Instantiate(_meshHolderPrefab);
        meshRenderer.transform.parent = parent;
        meshRenderer.transform.localPosition = placementObject.localPosition;
        meshRenderer.transform.localRotation = placementObject.localRotation;

        meshRenderer.Setup(isSmallFiller);

        return meshRenderer;
    }

    public void SpawnDestructionParticles(Transform parent, Mesh emissionShape, LevelStructure.DestructionParticles destructionParticleMask)
    {
        Transform particleTransform = PathologicalGames.PoolManager.Particles.Spawn(THResources.Effects.FXEnvironmentDestruction.Load());
        LevelStructureDestroyParticle particle = particleTransform.GetComponent<LevelStructureDestroyParticle>();

        particle.transform.position = parent.position;
        // Facing twice the parent position points the effect outward from the origin, away from
        // the planet centre.
        particle.transform.LookAt(parent.position*2);
        // Uses the parent's world scale so the effect matches a scaled structure.
        particle.transform.localScale = parent.lossyScale;

        particle.Play(destructionParticleMask, emissionShape);
    }

    [Inspect]
    private void GenerateLevelStructureAssets()
    {
    }

    /// <summary>
    /// Builds one mesh from every mesh filter under any enabled marker, or returns null if there
    /// are none.
    /// </summary>
    private Mesh GenerateMesh(LevelStructure levelStructureInstance, DestructibleMarker[] enabledMarker, int subsetNumber, int meshNumber)
    {
        // Get all child meshFilters
        MeshFilter[] meshFilters = levelStructureInstance.GetComponentsInChildren<MeshFilter>();
        List<MeshFilter> enabledMeshFilters = new List<MeshFilter>();
        foreach (MeshFilter meshFilter in meshFilters)
        {
            // Enable only meshFilters whose gameObject is child of an enabled destructible
            foreach (DestructibleMarker destructibleMarker in enabledMarker)
            {
                // A filter under nested markers is added once, for the first of them.
                if (meshFilter.transform.IsChildOf(destructibleMarker.transform))
                {
                    enabledMeshFilters.Add(meshFilter);
                    break;
                }
            }
        }
        if (enabledMeshFilters.Count == 0)
        {
            return null;
        }
        CombineInstance[] combine = new CombineInstance[enabledMeshFilters.Count];

        // Move back to center again
        int i = 0;
        // Multiplying by the inverse of the placement object's matrix puts every part into
        // placement-local space, which matches the pose SpawnMeshHolder gives its holder.
        Matrix4x4 worldToPlacement = levelStructureInstance.PlacementObject.localToWorldMatrix.inverse;
        while (i < enabledMeshFilters.Count)
        {
            combine[i].mesh = enabledMeshFilters[i].sharedMesh;
            Matrix4x4 totalOffset = worldToPlacement*enabledMeshFilters[i].transform.localToWorldMatrix;

            combine[i].transform = totalOffset;
            i++;
        }

        Mesh combinedMesh = new Mesh();
        combinedMesh.CombineMeshes(combine);

        // Normals are set to an empty array after combining.
        combinedMesh.normals = new Vector3[0];
        // Names look like "Name_2_5" for subset 2, mesh 5.
        combinedMesh.name = levelStructureInstance.name + "_" + subsetNumber + "_" +
                            meshNumber;

        return combinedMesh;
    }


}
