using UnityEngine;

public class DestructibleMarker : MonoBehaviour
{
    /// <summary>
    /// Tells the parent structure that a part is gone; with no parent nothing happens.
    /// </summary>
    private void OnDestroy()
    {
        LevelStructure levelStructureParrent = GetComponentInParent<LevelStructure>();
        if (levelStructureParrent != null)
        {
            levelStructureParrent.OnDestroyPart(this);
        }
    }
}
