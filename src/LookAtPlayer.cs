/*
 * Each late update, turns the object toward the player, using the player's up axis.
 */
using THUtils;

using UnityEngine;

public class LookAtPlayer : MonoBehaviour
{
    private void LateUpdate()
    {
        if (Singleton<PhysicsPlayer>.Instance)
        {
            transform.LookAt(Singleton<PhysicsPlayer>.Instance.transform, Singleton<PhysicsPlayer>.Instance.transform.up);
        }
    }
}
