/*
 * A spinning laser whose Attack runs one DOTween sequence. The laser's rotation speed ramps from
 * its slow value up to a fast value, holds, then ramps back down. In parallel, the walker's speed
 * override rises and falls, and the laser's own damage drops to zero and then returns. Midway
 * through each ramp, a separate per-second damage trigger, swoosh particles and a hidden laser
 * graphic take over and then hand back. Fast values come from a data row read in Awake. The laser
 * stays hidden until StartRotation, and AbortAttack ends the sequence and hides the laser again.
 */
using DG.Tweening;
using MiveRix;
using UnityEngine;

public class WalkingBombLasersRotating : WalkingBombAttackBase
{
    [SerializeField]
    private BombLaser _laserParent;
    [SerializeField]
    private GameObject _secondLaser;
    [SerializeField]
    private ParticleSystem _swooshParticles;
    [SerializeField]
    private GameObject _fastDamageTriggerObject;

    private float _rotationSpeedFast;
    private float _timeTillFast;
    private float _timeInFast;
    private float _damageHigh;
    private float _rotationSpeedSlow;
    private float _damageLow;

    private bool _active;
    private bool _started;
    private Sequence _sequence;
    public float OverrideMaxSpeed { get; private set; }
    private float _originalMaxSpeed;
    private float _fastMaxSpeed;

    private void Awake()
    {
        // The slow speed and damage are taken from the laser before any tween changes them, and
        // the ramp-down returns to exactly these values.
        _rotationSpeedSlow = _laserParent.RotationSpeed;
        _damageLow = _laserParent.Damage;
        _laserParent.gameObject.SetActive(false);
        _secondLaser.SetActive(false);

        var data = Google2u.GSBossBomb.Instance.GetRow(Google2u.GSBossBomb.rowIds.Values);

        _rotationSpeedFast = data.LaserRotationSpeedFast;
        _timeTillFast = data.LaserSpinUpTime;
        _timeInFast = data.LasterFastTime;
        _damageHigh = data.LaserFastDamage;
        _fastMaxSpeed = data.LasterFastMovementSpeed;
        // The particle lifetime covers the ramp-up plus the fast hold.
        _swooshParticles.startLifetime = _timeInFast + _timeTillFast;
    }

    private void Start()
    {
        EventForwarder.Get(_fastDamageTriggerObject).onTriggerStay += FastDamageOnTriggerStay;
    }

    private void FastDamageOnTriggerStay(GameObject go, Collider other)
    {
        IDamagable damageable = other.GetComponent<IDamagable>();
        // Damage is scaled by frame time, so _damageHigh is damage per second while inside the
        // trigger. Colliders that take no damage (ground, props) are passed over.
        if (damageable != null)
            damageable.Damage(_damageHigh * Time.deltaTime, transform.position, DamageType.Continuous, true);
    }

    public void ActivateSecondLaser()
    {
        // Turning on the second laser also starts the rotation.
        StartRotation();
        _secondLaser.SetActive(true);
    }

    private void FixedUpdate()
    {
        // Only the position is copied, so the laser keeps its own rotation.
        _laserParent.transform.position = transform.position;
    }

    public override void Attack()
    {
        // The override starts at the walker's current MaxSpeed, which is what the final speed
        // tween restores.
        _originalMaxSpeed = GetComponentInParent<EnemyWalkingBomb>().MaxSpeed;
        OverrideMaxSpeed = _originalMaxSpeed;

        _active = true;
        _sequence = DOTween.Sequence();
        // Timeline example with _timeTillFast 2 and _timeInFast 3: ramp up from 0 to 2, hold from
        // 2 to 5, ramp down from 5 to 7, and _active clears at 7.
        _sequence.Append(
            DOTween.To(() => _laserParent.RotationSpeed, x => _laserParent.RotationSpeed = x, _rotationSpeedFast, _timeTillFast)
            .SetEase(Ease.InQuad)
        );
        _sequence.AppendInterval(_timeInFast)
            .Append(
                DOTween.To(() => _laserParent.RotationSpeed, x => _laserParent.RotationSpeed = x, _rotationSpeedSlow, _timeTillFast)
                .SetEase(Ease.OutQuad)
            )
            .OnComplete(() => { _active = false; });

        // The speed tweens are placed on the same timeline as the rotation ramps: the first starts
        // at 0, the second at 5 in the example.
        _sequence.Insert(0, DOTween.To(() => OverrideMaxSpeed, x => OverrideMaxSpeed = x, _fastMaxSpeed, _timeTillFast));
        _sequence.Insert(_timeInFast + _timeTillFast, DOTween.To(() => OverrideMaxSpeed, x => OverrideMaxSpeed = x, _originalMaxSpeed, _timeTillFast));

        // Laser damage falls to zero during the ramp-up, while the fast trigger takes over, and
        // returns to _damageLow during the ramp-down.
        _sequence.Insert(0, DOTween.To(() => _laserParent.Damage, x => _laserParent.Damage = x, 0, _timeTillFast));
        _sequence.Insert(_timeInFast + _timeTillFast, DOTween.To(() => _laserParent.Damage, x => _laserParent.Damage = x, _damageLow, _timeTillFast));

        // The fast trigger switches on at 1 and off at 6 in the example, the midpoints of the two
        // ramps.
        _sequence.InsertCallback(_timeTillFast / 2, () => { _fastDamageTriggerObject.SetActive(true); _swooshParticles.Play(); _laserParent.HideGraphic(true); });
        _sequence.InsertCallback(_timeInFast + _timeTillFast + _timeTillFast / 2, () => { _fastDamageTriggerObject.SetActive(false); _laserParent.HideGraphic(false); });
    }

    public override bool Active
    {
        get
        {
            return _active;
        }
    }

    public void HideLasers(bool hide)
    {
        // Before StartRotation has been called, a request to show the lasers is turned into a
        // hide.
        if(!_started)
        {
           hide = true;
        }
        _laserParent.gameObject.SetActive(!hide);
    }

    public void StartRotation()
    {
        _started = true;
        _laserParent.gameObject.SetActive(true);
    }

    public override void AbortAttack()
    {
        if (_active)
        {
            if(_sequence != null && _sequence.IsPlaying())
            {
                // Completing with callbacks jumps the tweens to their end values and runs the
                // inserted callbacks (fast trigger off, graphic shown) and OnComplete, which clears _active.
                _sequence.Complete(true);
            }

            // The particles are stopped and cleared only if an attack was running.
            _swooshParticles.Stop();
            _swooshParticles.Clear();
        }
        // _started is reset, so HideLasers will keep the laser hidden until StartRotation is
        // called again.
        _started = false;
        _laserParent.gameObject.SetActive(false); 
    }
}
