/*
 * A burrowing enemy that travels along the planet surface hidden and can't be damaged. When it
 * attacks, it stops and shows a warning, then surfaces to hit whatever enters its attack trigger,
 * and later hides again. Attack schedules three delayed callbacks from a single start time
 * (surface, start hiding, finish exiting), so their order depends on the configured delays.
 * FixedUpdate forces a new attack when none has happened for a configured time. Trigger counts
 * against crater colliders choose between normal and lava particles, and Die plays a death
 * animation before deactivating.
 */
using System.Collections.Generic;
using DG.Tweening;
using ProceduralToolkit;
using THUtils;
using TypeSafe.Linq;
using UnityEngine;

public class EnemyWorm : EnemyBase
{
    /// <summary>
    /// Animator trigger name fired when the worm surfaces.
    /// </summary>
    [SerializeField]
    private string _attackAnimTrigger;
    [SerializeField] private string _hideAnimTrigger;
    /// <summary>
    /// Its trigger entries are forwarded to AttackColliderOnTriggerEnter. It is enabled on
    /// surfacing and disabled when hiding starts.
    /// </summary>
    [SerializeField]
    private Collider _attackCollider;
    /// <summary>
    /// Disabled in Awake and enabled only while the worm is surfaced, so it is hit only then.
    /// </summary>
    [SerializeField]
    private Collider _normalCollider;
    [SerializeField]
    private GameObject _normalMoveParticles;
    [SerializeField]
    private GameObject _lavaMoveParticles;
    [SerializeField]
    private EnemyHealthbar _enemyHealthbar;
    [SerializeField]
    private AudioClip _appearSound;
    [SerializeField]
    private AudioClip _hideSound;
    [SerializeField]
    private AudioClip _wormExplosionSound;
    [SerializeField]
    private AudioSource _movementSource;
    /// <summary>
    /// In seconds: the explosion effect starts moving at half this time, and the worm is
    /// deactivated at the full time.
    /// </summary>
    [SerializeField]
    private float _deathAnimationLength;

    /// <summary>
    /// Each target is hit at most once per surfacing; the list is cleared when the worm finishes
    /// hiding.
    /// </summary>
    private List<IDamagable> _attackedStuff = new List<IDamagable>();

    private Animator _animator;
    private bool _isAttacking;
    /// <summary>
    /// Attack sets this past the end of the stun, so the auto-attack countdown starts only after
    /// the worm has hidden again.
    /// </summary>
    private float _lastAttackTime;
    private bool _doExitAnim;
    /// <summary>
    /// A counter, not a flag, so overlapping craters are tracked correctly.
    /// </summary>
    private int _inCrater;

    /// <summary>
    /// Chosen about half the time in place of StunTime.
    /// </summary>
    public float AlternativeStunTime
    {
        get { return CustomValues[6]; }
    }
    // Number of seconds after which the worm will spawn again and attack if player has not already killed it
    private float AutoAttackAfterSeconds
    {
        get { return CustomValues[5]; }
    }
    /// <summary>
    /// CustomValues indices used: 0 damage, 1 stun, 2 surfacing delay, 3 hide animation length, 4
    /// push force, 5 auto-attack time, 6 alternative stun; at least seven entries are needed.
    /// </summary>
    private float DamageAmount
    {
        get { return CustomValues[0]; }
    }

    protected override ParticleSystem DeathParticlePrefab
    {
        // No death particles; Die spawns its own explosion.
        get { return null; }
    }

    private float DelayBeforeSurfacing
    {
        get { return CustomValues[2]; }
    }
    private float HideAnimLength
    {
        get { return CustomValues[3]; }
    }

    public override LayerMask PathfindingLayers
    {
        // Clears the Craters layer from the base pathfinding mask.
        get { return base.PathfindingLayers & ~(1 << (int)THLayers.Craters); }
    }

    protected override ParticleSystem ProjectileHit
    {
        get { return THResources.Effects.FXImpactGoopBig.Load().GetComponent<ParticleSystem>(); }
    }
    private float PushForce
    {
        get { return CustomValues[4]; }
    }
    private float StunTime
    {
        get { return CustomValues[1]; }
    }

    protected override void Awake()
    {
        base.Awake();
        _animator = GetComponentInChildren<Animator>();
        EventForwarder.Get(_attackCollider.gameObject).onTriggerEnter += AttackColliderOnTriggerEnter;
        _normalCollider.enabled = false;
    }

    private void Start()
    {
        // Places the center of mass at the rigidbody's local origin.
        _rigidbody.centerOfMass = Vector3.zero;
        _enemyHealthbar.SetVisibility(false);
    }

    /// <summary>
    /// Collider for crater detection
    /// </summary>
    /// <param name="other">The other/crater collider</param>
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == (int) THLayers.Craters)
        {
            _inCrater++;
            _normalMoveParticles.SetActive(false);
            _lavaMoveParticles.SetActive(true);
        }
    }

    /// <summary>
    /// Collider for crater detection
    /// </summary>
    /// <param name="other">The other/crater collider</param>
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == (int) THLayers.Craters)
        {
            _inCrater--;
            // Switches back to normal particles only after the last overlapping crater is left.
            // Entering two craters counts 2; leaving one leaves 1 and lava particles stay on.
            if (_inCrater > 0) return;
            _normalMoveParticles.SetActive(true);
            _lavaMoveParticles.SetActive(false);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Each time it is enabled, the worm starts hidden, not attacking, not attackable and not
        // stunned.
        _isAttacking = false;
        _isAttackable = false;
        _doExitAnim = false;
        _stunTime = 0;
        _autoKillDistance = false;
        _allowReSpawnWhenOutOfRange = false;
        // The auto-attack timer counts from enabling.
        _lastAttackTime = Time.time;

        _movementSource.Play();
    }

    protected override void FixedUpdate()
    {
        // Physics and the auto-attack check stop once the worm is dead.
        if (_doExitAnim || _isDead)
        {
            return;
        }

        base.FixedUpdate();
        // Snaps the worm onto the sphere of radius PlanetMarker.Radius around the origin.
        transform.position = transform.position.normalized * PlanetMarker.Radius;

        // Forces an attack once AutoAttackAfterSeconds have passed since _lastAttackTime.
        if (Time.time > _lastAttackTime + AutoAttackAfterSeconds)
        {
            State = EnemyState.Attack;
        }
    }

    #region Override base class

    protected override void CallDespawnEvent(bool beamOut)
    {
        // Starts the hide animation and delays the base despawn by its length plus one second.
        _animator.SetTrigger(_hideAnimTrigger);
        this.DelayExec(HideAnimLength + 1, () => base.CallDespawnEvent(beamOut));
    }

    protected override void SetLayer()
    {}

    protected override void Attack()
    {
        if (_doExitAnim || _isDead)
        {
            return;
        }

        // Stops the worm where the warning effect appears.
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        THUtils.Singleton<ParticleManager>.Instance
               .PlayEffectOnPlanetYUp(THResources.Effects.FXProjectileImpactWarningOrganic.Load().GetComponent<ParticleSystem>(),
                                      transform.position, 10f.ToVector3());

        //init worm stun
        State = EnemyState.InitialStun;
        // Random.value above 0.5 picks StunTime, otherwise AlternativeStunTime, roughly evenly.
        float stunTime = Random.value > 0.5f ? StunTime : AlternativeStunTime;
        _lastAttackTime = Time.time + stunTime;

        // init worm exit
        this.DelayExec(stunTime, () =>
                                 {
                                     _movementSource.Play();
                                     _isAttackable = false;
                                     _isAttacking = false;
                                     _enemyHealthbar.SetVisibility(false);
                                     _normalCollider.enabled = false;
                                     // Restores movement frozen by FreezeAll on surfacing, keeping
                                     // only rotation locked.
                                     _rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
                                     _attackedStuff.Clear();
                                 });

        //init worm appearing

        this.DelayExec(DelayBeforeSurfacing, () =>
                                             {
                                                 _movementSource.Stop();
                                                 THUtils.Singleton<AudioManager>.Instance
                                                        .PlayEffect(_appearSound, transform.position);
                                                 // Hitting, being hit and the healthbar all turn on
                                                 // together when the worm surfaces.
                                                 _attackCollider.enabled = true;
                                                 _isAttacking = true;
                                                 _isAttackable = true;
                                                 _normalCollider.enabled = true;
                                                 _rigidbody.constraints = RigidbodyConstraints.FreezeAll;
                                                 _animator.SetTrigger(_attackAnimTrigger);
                                                 _enemyHealthbar.SetVisibility(true);
                                                 // The lava version plays when the worm is inside at
                                                 // least one crater.
                                                 THUtils.Singleton<ParticleManager>.Instance.PlayEffect(
                                                                                                        _inCrater > 0
                                                                                                            ? THResources.Effects.FXEnemyWormEmergesLava.Load()
                                                                                                                         .GetComponent
                                                                                                                             <ParticleSystem>
                                                                                                                         ()
                                                                                                            : THResources.Effects.FXEnemyWormEmerges.Load()
                                                                                                                         .GetComponent
                                                                                                                             <ParticleSystem>(),
                                                                                                        position:
                                                                                                            transform
                                                                                                                .position,
                                                                                                        lookDirection:
                                                                                                            transform
                                                                                                                .position,
                                                                                                        rotationOffset:
                                                                                                            Quaternion
                                                                                                                .Euler(90,
                                                                                                                       0,
                                                                                                                       0));
                                             });

        // disable damage animation 
        this.DelayExec(stunTime - HideAnimLength, () =>
                                                  {
                                                      THUtils.Singleton<AudioManager>.Instance
                                                             .PlayEffect(_hideSound, transform.position);
                                                      // Hits stop when the hide animation starts, before
                                                      // the worm becomes unattackable at the end of the
                                                      // stun.
                                                      _attackCollider.enabled = false;
                                                      _animator.SetTrigger(_hideAnimTrigger);
                                                  });
    }

    protected override void Die(DamageType damageType, Vector3 damageDirection)
    {
        // The worm has to be vulnerable to get damage
        if (!_isAttackable)
        {
            return;
        }

        _isAttackable = false;
        // The large stun value keeps the worm stunned until the delayed deactivation below.
        _stunTime = 999;
        State = EnemyState.Stun;
        _animator.SetTrigger("death");
        THUtils.Singleton<AudioManager>.Instance.PlayEffect(_wormExplosionSound, transform.position);

        ParticleSystem explosionParticle = THUtils.Singleton<ParticleManager>.Instance
                                                   .PlayEffect(THResources.Effects
                                                                          .FXWormExplodesOldSchoolStyle.Load()
                                                                          .GetComponent<ParticleSystem>(),
                                                               transform.position,
                                                               transform.rotation);

        this.DelayExec(_deathAnimationLength * .5f, ()=>
                                             {
                                                 // During the second half of the death animation, the
                                                 // explosion effect moves to 40 % of the worm's
                                                 // position vector, toward the origin.
                                                 explosionParticle.transform.DOMove(transform.position*.4f, _deathAnimationLength*.5f);
                                             });

         this.DelayExec(_deathAnimationLength, () =>
                                              {
                                                  // The kill and deactivation happen only after the
                                                  // full death animation.
                                                  _isDead = true;
                                                  OnKilledByDamage(this);
                                                  OnDeactivate(true, damageType, false, damageDirection);
                                              });
    }

    /// <summary>
    /// Pushback is ignored.
    /// </summary>
    public override void DoPushback(float force){}
    #endregion

    #region Custom Methods

    private void AttackColliderOnTriggerEnter(GameObject go, Collider other)
    {
        if (_doExitAnim || _isDead)
        {
            return;
        }

        if (_isAttacking)
        {
            IDamagable damagable = other.GetComponent<IDamagable>();
            // A collider without IDamagable falls back to its attached rigidbody's object, which
            // covers child colliders.
            if (damagable == null && other.attachedRigidbody != null)
            {
                damagable = other.attachedRigidbody.GetComponent<IDamagable>();
            }

            if (damagable != null && !_attackedStuff.Contains(damagable))
            {
                _attackedStuff.Add(damagable);
                float damageAmount = DamageAmount;
                // Only the player takes DamageAmount; every other damagable gets an instant-kill
                // amount.
                if (damagable != THUtils.Singleton<PhysicsPlayer>.Instance)
                {
                    // instant kill rest of stuff
                    damageAmount = 9999999f;
                }

                damagable.Damage(damageAmount, transform.position, DamageType.MeleeHit);

                if (other.attachedRigidbody != null)
                {
                    // An impulse pushes the body directly away from the worm, scaled by PushForce.
                    other.attachedRigidbody.AddForce((other.attachedRigidbody.position - transform.position).normalized *
                                                     PushForce, ForceMode.Impulse);
                }
            }
        }
    }

    #endregion
}
