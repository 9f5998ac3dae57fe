/*
 * While active, this turns the gun about its local up axis at _rotationSpeed degrees per second
 * and fires whenever the weapon allows. That sprays shots around the bomb for _rotationTime
 * seconds, after which the rotation snaps back to identity. AbortAttack ends the attack early in
 * the same way.
 */
using UnityEngine;

public class WalkingBombShooting : WalkingBombAttackBase
{
    private float _rotationSpeed;
    private float _rotationTime;

    private RALVONO.Weapons.WeaponBase _weaponInstance;
    private bool _active;
    private float _activeTimeRemaining;

    private void Awake()
    {
        var data = Google2u.GSBossBomb.Instance.GetRow(Google2u.GSBossBomb.rowIds.Values);
        _rotationSpeed = data.ShootingRotationSpeed;
        _rotationTime = data.ShootingRotationTime;
    }

    private void Start()
    {
        // The weapon is spawned in Start, after Awake has read the rotation data.
        _weaponInstance = RALVONO.Weapons.WeaponSettings.Instance.SpawnWeaponInstance(Google2u.GSWeapons.rowIds.WalkingBombGun, false, transform);
        _weaponInstance.transform.SetParent(transform);
        _weaponInstance.transform.localPosition = Vector3.zero;
        _weaponInstance.transform.localScale = Vector3.one;
    }

    public override void Attack()
    {
        _active = true;
        _activeTimeRemaining = _rotationTime;
    }

    public override void AbortAttack()
    {
        if(_active)
        {
            _active = false;
            transform.localRotation = Quaternion.identity;
            _activeTimeRemaining = 0;
        }
    }

    public override bool Active
    {
        get { return _active; }
    }

    private void FixedUpdate()
    {
        if(_active)
        {
            if (_weaponInstance.CanShoot)
            {
                // Each shot goes along the gun's current facing.
                _weaponInstance.TryShoot(transform.rotation, null, transform.parent);
            }

            // For example, at 90 degrees per second for 4 seconds, the gun makes one full turn.
            transform.Rotate(Vector3.up, _rotationSpeed * Time.deltaTime, Space.Self);

            _activeTimeRemaining -= Time.deltaTime;
            if (_activeTimeRemaining <= 0)
            {
                _active = false;
                // Resetting the local rotation leaves the gun facing forward for the next attack.
                transform.localRotation = Quaternion.identity;
            }
        }
    }
}
