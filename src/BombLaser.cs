/*
 * Turns the object about its local Z axis each physics step and applies damage on request through
 * DoDamage. The turn goes through the rigidbody or through the transform, depending on
 * _useRigidbody.
 */
using UnityEngine;

#pragma warning disable 0649

public class BombLaser : MonoBehaviour {
    private const bool _dontBlock = true;

    [SerializeField]
    private float _rotationSpeed = 90f;

    [SerializeField]
    private float _damage = 5f;

    [SerializeField]
    private float _enemyDamageMultiplier = 2f;

    [SerializeField]
    private float _explosionForce = 150f;

    [SerializeField]
    private float _radius = 10f;
    
    [SerializeField]
    private Collider _ignore;

    [SerializeField]
    private bool _useRigidbody = true;

    public float RotationSpeed {
        get { return _rotationSpeed; }
        set { _rotationSpeed = value; }
    }

    public float Damage {
        get { return _damage; }
        set { _damage = value; }
    }

    private Rigidbody _rigidbody;
    private BlockerRequest _removeBlockerRequest;
    private ParticleSystem _robotParticle;
    private MeshRenderer[] _meshRenderers;

    private void Awake() {
        _rigidbody = GetComponent<Rigidbody>();
        // Inactive renderers are included, so HideGraphic covers them too.
        _meshRenderers = GetComponentsInChildren<MeshRenderer>( true );
        _robotParticle = THResources.Effects.FXShieldImpactHexagon.Load().GetComponent<ParticleSystem>();
    }

    private void FixedUpdate() {
        // Inside FixedUpdate, deltaTime is the fixed step: at 90 °/s and 0.02 s that is 1.8° per
        // step.
        var deltaRotation = Quaternion.Euler( new Vector3( 0f, 0f, _rotationSpeed ) * Time.deltaTime );

        if ( _useRigidbody ) {
            _rigidbody.MoveRotation( _rigidbody.rotation * deltaRotation );
        } else {
            transform.rotation *= deltaRotation;
        }
    }

    /// <summary>
    /// Damage is a per-second rate scaled by the fixed step: 5 × 0.02 = 0.1 per call. Non-robot
    /// enemies take double, 0.2, and robots take none.
    /// </summary>
    public void DoDamage( IDamagable other ) {
        if ( other != null && _damage > 0f ) {

            EnemyBase eb = other as EnemyBase;

            if ( eb == null ) {
                other.Damage( _damage * Time.fixedDeltaTime, transform.position, DamageType.Continuous );
            } else if ( !eb.IsRobot ) {
                other.Damage( _damage * Time.fixedDeltaTime * _enemyDamageMultiplier, transform.position, DamageType.Continuous );
            }
        }
    }

    public void HideGraphic( bool hide ) {
        for ( int i = 0; i < _meshRenderers.Length; i++ ) {
            _meshRenderers[ i ].enabled = !hide;
        }
    }

    private void OnEnable() {
    }

    private void OnDisable() {
    }

    /// <summary>
    /// Draws _radius only as an editor gizmo.
    /// </summary>
    private void OnDrawGizmosSelected() {
        Gizmos.DrawWireSphere( transform.position, _radius );
    }

}
