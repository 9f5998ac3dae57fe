/*
 * When destroyed, passes itself to the nearest LevelStructure parent, if there is one, through
 * OnDestroyPart.
 */
using UnityEngine;

public class DestructibleMarker : MonoBehaviour
{
    private void OnDestroy()
    {
        LevelStructure levelStructureParent = GetComponentInParent<LevelStructure>();
        if (levelStructureParent != null)
        {
            levelStructureParent.OnDestroyPart(this);
        }
    }
}
