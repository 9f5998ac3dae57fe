using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds precombined meshes: each subset has 2^_partsPerSubset meshes, one per part state
/// combination.
/// </summary>
public class LevelStructureAsset : ScriptableObject
{
    [SerializeField] private List<Mesh> _meshes;

    [SerializeField] private int _subsetCount;

    [SerializeField] private int _partsPerSubset;

    /// <summary>
    /// SubstructureCount, if multiple structures are applied
    /// </summary>
    public int SubsetCount
    {
        get { return _subsetCount; }
        set { _subsetCount = value; }
    }

    /// <summary>
    /// True if the structure has one set for the small fillers
    /// </summary>
    public bool IsSmallFiller
    {
        // Simple detection, but should do the trick
        get { return _partsPerSubset == 1 && _subsetCount == 1; }
    }

    public Mesh GetFillerMesh()
    {
        return _meshes[1];
    }

    // Editor stuff
    public void Populate(List<Mesh> meshes, int subsetCount, int meshesPerSubset)
    {
    }

    /// <summary>
    /// Builds a bit index from this subset's part flags and returns the matching mesh, or null if
    /// the index is out of range or 0.
    /// </summary>
    public Mesh GetMesh(bool[] destroyedParts, int subsetIndex)
    {
        // Pow 2 of the partsPerSubset gives the max Meshes per Subset
        int max = Mathf.RoundToInt(Mathf.Pow(2, _partsPerSubset));

        bool[] subsetState = new bool[_partsPerSubset];
        for (int i = 0; i < _partsPerSubset; i++)
        {
            int destructionIndex = _partsPerSubset*subsetIndex + i;

            // Not all instances might have a destruction, like the smallFillers have none
            if (destructionIndex < destroyedParts.Length)
                subsetState[i] = destroyedParts[destructionIndex];
        }

        // Now get the index for the given crumbleSubset
        int index = BinaryHelper.BitArrayToIndex(subsetState);

        // Now move, max, total, index
        int mixedStatesArrayIndex = index + subsetIndex * max; // max for size of one
        if (mixedStatesArrayIndex < _meshes.Count && mixedStatesArrayIndex > 0)
        {
            return _meshes[mixedStatesArrayIndex];
        }
        return null;
    }
}
