/*
 * Attack points the bomb, starts two lasers at plus and minus 90 degrees of local yaw, and waits
 * _initialDelay. Update then sweeps both lasers to zero yaw over _attackTime, after which it hides
 * them and clears Active. Trigger enters on either laser go to LaserOnTriggerEnter. That handler
 * damages each IDamagable, scaling the damage up for enemies, and pushes its rigidbody away from
 * the bomb. The _alreadyDamaged list is emptied on every Attack, so a target is hit at most once
 * per attack, even if both lasers cross it.
 */
using System.Collections.Generic;
using UnityEngine;

public class WalkingBombLasers : WalkingBombAttackBase
{
    [SerializeField]
    private Transform _laserLeft;
    [SerializeField]
    private Transform _laserRight;
    [SerializeField]
    private float _attackTime = 1f;
    [SerializeField]
    private float _initialDelay = 0.5f;
    [SerializeField]
    private int _damage = 5;
    [SerializeField]
    private float _enemyDamageMultiplier = 2f;
    [SerializeField]
    private float _explosionForce = 150f;
    private bool _active;
    private float _activeTime = 0;
    private List<IDamagable> _alreadyDamaged = new List<IDamagable>();
    private Quaternion _leftRotation;
    private Quaternion _rightRotation;
    private float _delay;

    private void Awake()
    {
        _leftRotation = Quaternion.Euler(0, 90, 0);
        _rightRotation = Quaternion.Euler(0, -90, 0);
        // Both lasers share this handler and one _alreadyDamaged list.
        EventForwarder.Get(_laserLeft.gameObject).onTriggerEnter += LaserOnTriggerEnter;
        EventForwarder.Get(_laserRight.gameObject).onTriggerEnter += LaserOnTriggerEnter;
    }

    public override void Attack()
    {
        _active = true;
        _activeTime = 0f;
        _delay = _initialDelay;
        Vector3 relativePos = Vector3.ProjectOnPlane(MiveRix.Singleton<PhysicsPlayer>.Instance.transform.position, transform.position);
        transform.rotation = Quaternion.LookRotation(relativePos, transform.position);
        _laserLeft.localRotation = _leftRotation;
        _laserRight.localRotation = _rightRotation;

        _laserLeft.gameObject.SetActive(true);
        _laserRight.gameObject.SetActive(true);

        _alreadyDamaged.Clear();
    }

    public override bool Active { get { return _active; } }

    private void Update()
    {
        if (_active)
        {
            // The sweep does not start until the delay runs out, so the lasers stay visible at
            // their starting angles until then.
            if (_delay > 0f)
            {
                _delay -= Time.deltaTime;
            }
            else
            {
                // The fraction is elapsed sweep time over _attackTime. With _attackTime 1 and 0.5
                // seconds elapsed, each laser is halfway, at 45 degrees.
                _laserLeft.localRotation = Quaternion.Lerp(_leftRotation, Quaternion.identity, _activeTime / _attackTime);
                _laserRight.localRotation = Quaternion.Lerp(_rightRotation, Quaternion.identity, _activeTime / _attackTime);

                _activeTime += Time.deltaTime;
                // When the sweep ends the lasers are hidden and _active is cleared, which ends the
                // attack.
                if(_activeTime >= _attackTime)
                {
                    _active = false;
                    _laserLeft.gameObject.SetActive(false);
                    _laserRight.gameObject.SetActive(false);
                }
            }
        }
    }

    public void LaserOnTriggerEnter(GameObject go, Collider other)
    {
        IDamagable damagable = other.gameObject.GetComponent<IDamagable>();
        if(damagable != null && !_alreadyDamaged.Contains(damagable))
        {
            // With the defaults, an EnemyBase takes 5 × 2 = 10 damage and any other target takes
            // 5.
            damagable.Damage(_damage * (damagable is EnemyBase ? _enemyDamageMultiplier : 1), transform.position, DamageType.None);

            if (other.attachedRigidbody != null)
            {
                // The push points from the bomb toward the hit body, with a strength of
                // _explosionForce.
                Vector3 direction = (other.attachedRigidbody.position - transform.position).normalized;
                other.attachedRigidbody.AddForce(direction * _explosionForce, ForceMode.Impulse);
            }
            _alreadyDamaged.Add(damagable);
        }      
    }

    public void StartRotation() { }

    public override void AbortAttack() { }
}
