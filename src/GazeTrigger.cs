using System;
using UnityEngine;

/// <summary>
/// Tells when the player's head turns toward this object: the camera's forward lies within a plain
/// angle of the direction to it.
/// </summary>
public class GazeTrigger : MonoBehaviour
{
    [SerializeField] private float _angle = 20f;

    private bool _wasLooking;

    /// <summary>
    /// Raised once each time the gaze comes onto the object.
    /// </summary>
    public event Action GazeEnter;

    public bool PlayerIsLooking
    {
        get
        {
            var cam = Camera.main;
            return cam != null && Vector3.Angle(cam.transform.forward, transform.position - cam.transform.position) < _angle;
        }
    }

    private void Update()
    {
        var looking = PlayerIsLooking;
        if (looking && !_wasLooking && GazeEnter != null) GazeEnter();
        _wasLooking = looking;
    }
}
