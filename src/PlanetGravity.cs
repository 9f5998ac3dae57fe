using UnityEngine;

/// <summary>
/// The planet's gravity for a body that leaves the surface (the player, pickups, enemies): pulls
/// its rigidbody toward the planet centre and keeps its up axis along the planet normal, so that
/// its local x and z stay tangent to the surface.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PlanetGravity : MonoBehaviour
{
    [SerializeField] private float _gravity = 30f;

    private Rigidbody _rigidbody;

    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _rigidbody.useGravity = false;
    }

    private void FixedUpdate()
    {
        Vector3 up = transform.position.normalized;
        _rigidbody.AddForce(-up * _gravity, ForceMode.Acceleration);
        transform.rotation = Quaternion.FromToRotation(transform.up, up) * transform.rotation;
    }
}
