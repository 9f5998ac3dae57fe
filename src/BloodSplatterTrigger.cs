/*
 * Entering any trigger collider switches the player's footsteps to blood-coloured prints.
 */
using UnityEngine;

// ReSharper disable CheckNamespace
public class BloodSplatterTrigger : MonoBehaviour
{
    void OnTriggerEnter()
    {
        PlayerFootstepManager.Instance.SetFootstepsColorBlood();
    }
}
