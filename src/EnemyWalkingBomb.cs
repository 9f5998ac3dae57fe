/*
 * A planet-walking boss that stays idle until the player first comes within a configured range,
 * then fires one attack component at a time with a cooldown between them. Every few seconds it
 * raises a shield that stuns it and makes it unattackable. As health falls past configured
 * thresholds it moves through phases 0 to 2, each with its own attack rotation. Each phase change
 * stuns the boss and animates the UI healthbar; the State setter applies the new phase's laser
 * effect when that stun ends. Death is held back behind a final stun, with a blinking warning bar
 * that speeds up.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInspector;
using DG.Tweening;
using Google2u;
using ProceduralToolkit;
using THUtils;
using TypeSafe.Linq;
using UnityEngine;
using UnityQuery;

public class EnemyWalkingBomb : EnemyBase
{
    /// <summary>
    /// Phase 0 uses only this attack; phases 1 and 2 alternate it with their special attack. It is
    /// aborted on every phase switch.
    /// </summary>
    [SerializeField]
    private WalkingBombAttackBase _shooting;

    /// <summary>
    /// Special attack of phase 1. While it is active, its OverrideMaxSpeed replaces the walking
    /// speed. It is hidden during shield and phase-change stuns.
    /// </summary>
    [SerializeField]
    private WalkingBombLasersRotating _lasers;

    /// <summary>
    /// Special attack of phase 2, alternated with _shooting.
    /// </summary>
    [SerializeField]
    private WalkingBombAttackBase _rockets;

    [SerializeField]
    private GameObject _shield;

    /// <summary>
    /// Damage indexes entries 0 to 3, so at least four are needed. Entry 3 must carry a
    /// ParticleSystem whose emission rate is raised as health drops.
    /// </summary>
    [SerializeField]
    private GameObject[] _damageObjects;

    [SerializeField]
    private Animator _animator;

    /// <summary>
    /// Each entry needs a SphereCollider; its radius is stored at the same index in
    /// _legColliderRadius, which CheckLegs reads.
    /// </summary>
    [SerializeField]
    private ParticleSystem[] _legDustParticles;

    [SerializeField]
    private MeshRenderer _warningBar;

    /// <summary>
    /// Each completed blink's duration is divided by this. With 1.1 and a first blink of 1 s, the
    /// blinks last about 1, 0.91, 0.83 s and so on.
    /// </summary>
    [SerializeField]
    private float _warningBlinkMultiplicator = 1.1f;

    [SerializeField]
    private AnimationCurve _warningAlphaBlink;

    [SerializeField]
    private ParticleSystem _phaseChangeParticles;

    /// <summary>
    /// Trigger entries on these objects spawn footstep effects through FootstepOnTriggerEnter.
    /// </summary>
    [SerializeField]
    private GameObject[] _footstepTrigger;

    /// <summary>
    /// Sets the maximum health under which the enemy switches to a new attack type
    /// </summary>
    private int[] _useAttackWhenHealthLower;

    /// <summary>
    /// The delay between attacks
    /// </summary>
    private float _attackInterval;

    /// <summary>
    /// The cooldown till the next attack
    /// </summary>
    [Inspect, ReadOnly]
    private float _attackDelay;

    /// <summary>
    /// Squared in Awake so Update can compare against sqrMagnitude without taking a square root.
    /// </summary>
    private float _initialAttackDistanceSqr;

    /// <summary>
    /// Latches true the first time the player comes within range and is never reset here. Until
    /// then Update runs no timers and Attack does nothing.
    /// </summary>
    private bool _playerNearEnough;

    /// <summary>
    /// The current Phase of the boss
    /// </summary>
    [Inspect, ReadOnly]
    private int _currentPhase;

    /// <summary>
    /// The state of the current phase
    /// </summary>
    [Inspect, ReadOnly]
    private int _currentPhaseState;

    [SerializeField]
    private bool _debugTakeMoreDamage;

    /// <summary>
    /// Number of seconds till the shield will be reenabled 
    /// </summary>
    private float _shieldAfterSeconds;

    /// <summary>
    /// Number of seconds to stay in shield mode
    /// </summary>
    private float _shieldDuration;

    /// <summary>
    /// Counter for seconds before shield will be reactivated
    /// </summary>
    [Inspect, ReadOnly]
    private float _timeUntilShield;

    /// <summary>
    /// The stun times after a phase change. Must contain n - 1 entries (where n is the number of phases)
    /// </summary>
    private List<float> _phaseChangeStunTimes;

    /// <summary>
    /// Coroutine checking whether legs kick up dust
    /// </summary>
    private Coroutine _checkLegs;

    /// <summary>
    /// Starts as _shooting in Start. Update checks its Active flag so that neither the shield nor
    /// the cooldown interrupts a running attack.
    /// </summary>
    [Inspect, ReadOnly]
    private WalkingBombAttackBase _activeAttack;

    private float _bodyColliderRadius;
    /// <summary>
    /// Radius of each leg of the boss
    /// </summary>
    private List<float> _legColliderRadius = new List<float>();

    /// <summary>
    /// Config row loaded once in Awake; MaxSpeed also reads it on every access.
    /// </summary>
    private GSBossBombRow _bossBombRow;

    /// <summary>
    /// Current duration of one warning blink
    /// </summary>
    private float _flashTime;

    /// <summary>
    /// The tweener handling warning blink animation
    /// </summary>
    private Tweener _tweener;

    /// <summary>
    /// Info for new phase
    /// </summary>
    private int _newPhaseEffect;

    private float _laserOverrideMaxSpeed;

    #region Override Base Class

    protected override ParticleSystem DeathParticlePrefab
    {
        // Loads the resource again on each access instead of caching it.
        get { return THResources.Effects.FXExplosionBossBomb.Load().GetComponent<ParticleSystem>(); }
    }

    public override float MaxSpeed
    {
        // Priority order: an active laser attack first, then fast walking when the target is
        // farther than FastWalkDistance, then the base speed.
        get
        {
            float maxSpeed;

            if (_activeAttack == _lasers && _activeAttack.Active)
            {
                maxSpeed = _lasers.OverrideMaxSpeed;
            }
            else if (Vector3.Distance(transform.position, _target.position) > _bossBombRow.FastWalkDistance)
            {
                maxSpeed = _bossBombRow.FastWalkSpeed;
            }
            else
            {
                maxSpeed = base.MaxSpeed;
            }

            return maxSpeed;
        }
    }

    public override LayerMask PathfindingLayers
    {
        // An empty layer mask.
        get { return 0; }
    }

    protected override ParticleSystem ProjectileHit
    {
        get { return THResources.Effects.FXImpactMetal.Load().GetComponent<ParticleSystem>(); }
    }

    public override EnemyState State
    {
        get { return _state; }
        // Leaving Stun restores walking, hides the shield, re-enables damage and lasers, and
        // restarts the leg dust check (stopped when the shield came up, still running after other
        // stuns).
        protected set
        {
            // Runs only on the transition out of Stun, so assigning Stun while already stunned
            // does not repeat this restore.
            if (value != EnemyState.Stun && _state == EnemyState.Stun)
            {
                Debug.Log(Log.WithTimestamp("bossbomb Stun End!"));

                GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
                _shield.SetActive(false);
                _isAttackable = true;
                _lasers.HideLasers(false);
                _animator.SetBool("walking", true);
                _phaseChangeParticles.Stop();

                THUtils.Singleton<EnemySpawn>.Instance.OverrideNearBombSpawning = false;
                // Passes only this boss in the array.
                THUtils.Singleton<EnemySpawn>.Instance.BeamOutKillAllEnemies(new EnemyBase[] {this});

                // check for legs
                StopCoroutine(_checkLegs);
                _checkLegs = StartCoroutine(CheckLegs());
                // _newPhaseEffect holds the phase number set by SwitchToPhase. It is applied here
                // once the stun ends: phase 1 starts the laser rotation, phase 2 adds a second
                // laser. It is then cleared so it runs only once.
                if (_newPhaseEffect > 0)
                {
                    if (_newPhaseEffect == 1)
                    {
                        _lasers.StartRotation();
                    }
                    
                    if (_newPhaseEffect == 2)
                    {
                        _lasers.ActivateSecondLaser();
                    }
                    _newPhaseEffect = 0;
                }
            }
            // Assigned after the transition logic, so the check above compares against the old
            // state.
            _state = value;
        }
    }

    #endregion

    #region Regular MonoBehaviour Methods

    protected override void Awake()
    {
        base.Awake();
        _bossBombRow = GSBossBomb.Instance.GetRow(GSBossBomb.rowIds.Values);
        _useAttackWhenHealthLower = _bossBombRow.UseAttackWhenHealthLower.ToArray();
        _attackInterval = _bossBombRow.AttackInterval;
        _initialAttackDistanceSqr = _bossBombRow.InitialAttackDistance * _bossBombRow.InitialAttackDistance;
        // Randomized once per instance between the row's two bounds; every later shield reset
        // reuses this same value.
        _shieldAfterSeconds = Random.Range(_bossBombRow.ShieldAfterSeconds[0], _bossBombRow.ShieldAfterSeconds[1]);
        _shieldDuration = _bossBombRow.ShieldDuration;
        // Die reads index 2 and SwitchToPhase reads newPhase - 1, so the list needs at least three
        // entries.
        _phaseChangeStunTimes = _bossBombRow.PhaseChangeStunTimes;

        foreach (ParticleSystem legDustParticle in _legDustParticles)
        {
            // Keeps the radii parallel to _legDustParticles, index for index.
            _legColliderRadius.Add(legDustParticle.GetComponent<SphereCollider>().radius);
        }

        for (int i = 0; i < _footstepTrigger.Length; i++)
        {
            EventForwarder.Get(_footstepTrigger[i]).onTriggerEnter += FootstepOnTriggerEnter;
        }
    }

    private void Start()
    {
        Deactivate += OnDeactivateCallback;
        // Base-class tuning: a 4 s attack stun, no turning toward the target, no distance-based
        // auto kill, and walking during attacks.
        _attackStunTime = 4;
        _rotateTowardsEnemy = false;
        _autoKillDistance = false;
        _walkWhileAttacking = true;
        _activeAttack = _shooting;
        _timeUntilShield = _shieldAfterSeconds;
        // The handle is kept so the shield stun and the end of Stun can stop this loop and restart
        // it.
        _checkLegs = StartCoroutine(CheckLegs());
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Only when a healthbar singleton exists. A stun time of 0 applies the phase 0 mapping
        // immediately, without a tween.
        if (THUtils.Singleton<WalkingBombHealthbar>.Instance != null)
        {
            UpdateHealthbarMapping(0);
        }
    }

    private void Update()
    {
        if (!_playerNearEnough)
        {
            // Plain distance from the player, compared squared; the target used elsewhere is not
            // checked here.
            if ((transform.position - THUtils.Singleton<PhysicsPlayer>.Instance.transform.position).sqrMagnitude <
                _initialAttackDistanceSqr)
            {
                _playerNearEnough = true;
            }
            return;
        }

        if (_state == EnemyState.Stun)
        {
            return;
        }

        // When the shield timer has run out, the shield waits for the current attack to finish,
        // retrying every frame.
        if (_timeUntilShield <= 0)
        {
            if (_activeAttack.Active)
            {
                return;
            }
            // _stunTime is set before State becomes Stun so the stun uses the shield duration.
            _stunTime = _shieldDuration;
            State = EnemyState.Stun;
            _animator.SetBool("walking", false);
            StopCoroutine(_checkLegs);
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            _shield.SetActive(true);
            _lasers.HideLasers(true);
            // Restarts the countdown to the next shield once this one is raised.
            _timeUntilShield = _shieldAfterSeconds;
            _isAttackable = false;
            THUtils.Singleton<EnemySpawn>.Instance.OverrideNearBombSpawning = true;
        }
        else if (State != EnemyState.Stun)
        {
            // The shield timer runs even during attacks, but the attack cooldown only counts down
            // while no attack is active.
            _timeUntilShield -= Time.deltaTime;

            if (_activeAttack.Active)
            {
                return;
            }

            _attackDelay -= Time.deltaTime;
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Snaps the boss onto a sphere of radius PlanetMarker.Radius around the origin after each
        // physics step. With a radius of 10, a position of (0, 12, 0) becomes (0, 10, 0).
        transform.position = transform.position.normalized * PlanetMarker.Radius;
    }

    private void OnDisable()
    {
        _tweener.Kill();
        // Resets the warning bar's tint alpha to 0 so a re-enabled boss does not show a lit bar.
        _warningBar.material.SetColor("_TintColor", _warningBar.material.GetColor("_TintColor").WithA(0));
    }

    #endregion

    #region Public Methods

    public override void Damage(float damage, Vector3 damageOrigin, DamageType damageType, bool continuousDamage = false,
                                Vector3 direction = default(Vector3))
    {
        base.Damage(damage, damageOrigin, damageType, continuousDamage);

        // Scans from the deepest threshold upward and switches to the first one met. Thresholds
        // {1000, 600, 300} at health 550 give phase 1; a drop from 700 to 250 jumps straight to
        // phase 2. SwitchToPhase ignores phases that are not higher than the current one.
        for (int i = _useAttackWhenHealthLower.Length - 1; i >= 0; i--)
        {
            if (Health <= _useAttackWhenHealthLower[i])
            {
                SwitchToPhase(i);
                break;
            }
        }

        // update sick effects on visuals
        float healthPart = InitialHealth / 4;
        // Each visual stage runs once, guarded by activeSelf. With InitialHealth 1000, healthPart
        // is 250: below 750 objects 0 and 3 appear, below 500 object 1 appears and the smoke rate
        // becomes 5, below 250 object 2 appears and the rate becomes 10.
        if (Health < healthPart * 3 && !_damageObjects[0].activeSelf)
        {
            _damageObjects[0].SetActive(true);
            _damageObjects[3].SetActive(true);
        }

        if (Health < healthPart * 2 && !_damageObjects[1].activeSelf)
        {
            _damageObjects[1].SetActive(true);
            var emission = _damageObjects[3].GetComponent<ParticleSystem>().emission;
            emission.rate = new ParticleSystem.MinMaxCurve(5);
        }

        if (Health < healthPart * 1 && !_damageObjects[2].activeSelf)
        {
            _damageObjects[2].SetActive(true);
            var emission = _damageObjects[3].GetComponent<ParticleSystem>().emission;
            emission.rate = new ParticleSystem.MinMaxCurve(10);
        }
    }

    protected override void Die(DamageType damageType, Vector3 damageDirection)
    {
        // The bomb has to be vulnerable to get damage
        if (!_isAttackable)
        {
            return;
        }

        // The large delay and stun values keep the boss stunned and idle until the delayed
        // deactivation below.
        _isAttackable = false;
        _attackDelay = 999;
        _stunTime = 999;
        State = EnemyState.Stun;
        _animator.SetBool("walking", false);
        _animator.SetTrigger("phasechange");
        _phaseChangeParticles.Play();
        FlashWarning();

        // The actual death, kill event and deactivation happen only after the third phase-change
        // stun time, while the warning bar blinks.
        this.DelayExec(_phaseChangeStunTimes[2], () =>
                      {
                          _isDead = true;
                          OnKilledByDamage(this);
                          OnDeactivate(true, damageType, false, damageDirection);
                      });
    }

    #endregion

    #region Private Methods

    protected override void SetLayer()
    {
        UnityUtils.SetLayer(gameObject, "BigEnemyOnPath", true,
                            _lasers.transform, _animator.transform, _shield.transform);
    }

    protected override bool CloseEnoughForAttack()
    {
        // Compares the plain, unsquared distance to CustomValues[0].
        return (Vector3.Distance(_target.position, transform.position) < CustomValues[0]);
    }

    protected override bool ObstacleInTheWay(Vector3 fromPosition, bool shooting, int customSpherecastLayers = -1)
    {
        // The boss never treats anything as blocking its path or shots.
        return false;
    }

    protected override void Attack()
    {
        // No attack during the cooldown or before the player has first come close.
        if (_attackDelay > 0 || !_playerNearEnough)
        {
            return;
        }

        // In phases 1 and 2, _currentPhaseState toggles between attacks. After a switch to phase 1
        // it starts at 0, so the order is lasers, shooting, lasers, and so on.
        switch (_currentPhase)
        {
            case 0:
                _activeAttack = _shooting;
                break;
            case 1:
                if (_currentPhaseState == 0)
                {
                    _activeAttack = _lasers;
                    _currentPhaseState = 1;
                }
                else
                {
                    _activeAttack = _shooting;
                    _currentPhaseState = 0;
                }
                break;
            case 2:
                if (_currentPhaseState == 0)
                {
                    _activeAttack = _rockets;
                    _currentPhaseState = 1;
                }
                else
                {
                    _activeAttack = _shooting;
                    _currentPhaseState = 0;
                }
                break;
        }

        _activeAttack.Attack();
        // Starts the cooldown that Update counts down while no attack is active.
        _attackDelay = _attackInterval;
    }

    private void FootstepOnTriggerEnter(GameObject go, Collider other)
    {
        // The effect is placed at the trigger object's position, projected onto the planet
        // surface.
        Vector3 pos = go.transform.position.normalized * PlanetMarker.Radius;
        bool inCrater = THUtils.Singleton<CraterManager>.Instance.IsPositionInCrater(go.transform.position);
        GameObject particleTemplate = inCrater ? THResources.Effects.FXImpactLava.Load() : THResources.Effects.FXBossBombFootStep.Load();
        THUtils.Singleton<ParticleManager>.Instance.PlayEffect(particleTemplate.GetComponent<ParticleSystem>(), pos, pos);
    }

    /// <summary>
    /// Checks if a leg is placed in a crater and starts kicking dust up if it is
    /// </summary>
    private IEnumerator CheckLegs()
    {
        while (true)
        {
            for (int i = 0; i < _legDustParticles.Length; i++)
            {
                // Each leg's dust plays while a sphere of that leg's collider radius overlaps the
                // masked layers, and stops otherwise; the check runs every 0.2 s.
                if (Physics.CheckSphere(_legDustParticles[i].transform.position, _legColliderRadius[i], 512))
                {
                    _legDustParticles[i].Play();
                }
                else
                {
                    _legDustParticles[i].Stop();
                }
            }
            yield return new WaitForSeconds(.2f);
        }
    }

    /// <summary>
    /// Blinking red to warn the player
    /// </summary>
    private void FlashWarning()
    {
        // The first blink lasts as long as the curve's last key time.
        _flashTime = _warningAlphaBlink.keys.Last().time;
        StartTween();
    }

    private void StartTween()
    {
        _tweener = DOTween.ToAlpha(() => _warningBar.material.GetColor("_TintColor"),
                                   c => _warningBar.material.SetColor("_TintColor", c), 1, _flashTime)
                          .SetEase(_warningAlphaBlink)
                          .OnComplete(() =>
                              {
                                  // Each completed blink starts a shorter one. The chain continues
                                  // until OnDisable kills _tweener.
                                  _flashTime /= _warningBlinkMultiplicator;
                                  StartTween();
                              });
    }

    private void OnDeactivateCallback(EnemyBase enemyBase, float delay)
    {
        // Creates a crater at the position where the boss is deactivated.
        THUtils.Singleton<CraterManager>.Instance.PrepareCrater(transform.position);
        THUtils.Singleton<CraterManager>.Instance.SpawnCrater(transform.position, false);
    }

    /// <summary>
    /// Change current boss phase
    /// </summary>
    /// <param name="newPhase">New phase</param>
    private void SwitchToPhase(int newPhase)
    {
        // Only forward phase changes pass, so repeated or lower phases from Damage are ignored.
        if (_currentPhase != newPhase && newPhase > _currentPhase)
        {
            Debug.Log(Log.WithTimestamp("bossbomb New Phase: ") + newPhase);

            // interrupt running attacks before switching the phase
            _shooting.AbortAttack();
            // Aborts every attack the old phase could have started; _shooting is available in
            // every phase.
            if (_currentPhase >= 1)
            {
                _lasers.AbortAttack();
            }
            if (_currentPhase >= 2)
            {
                _rockets.AbortAttack();
            }

            // switch to phase
            _currentPhase = newPhase;
            _currentPhaseState = 0;
            // The shield countdown restarts so the shield does not come up right after the phase
            // stun.
            _timeUntilShield = _shieldAfterSeconds;
            _newPhaseEffect = newPhase;

            // needed until new phase effects inactive
            _stunTime = _phaseChangeStunTimes[newPhase - 1];
            // The healthbar refill animation lasts exactly as long as the stun.
            UpdateHealthbarMapping(_stunTime);

            State = EnemyState.Stun;
            _isAttackable = false;

            _animator.SetBool("walking", false);
            _animator.SetTrigger("phasechange");
            _phaseChangeParticles.Play();
        }
    }

    private void UpdateHealthbarMapping(float stunTime)
    {
        // if stunTime 0 don't start a tween
        if (stunTime <= 0)
        {
            DoMapping();
        }
        else
        {
            // animate healthbar
            THUtils.Singleton<WalkingBombHealthbar>.Instance.SetDamageMapping(0, 0);

            DG.Tweening.DOTween.To(() => THUtils.Singleton<WalkingBombHealthbar>.Instance.FillAmount,
                                       value =>
                                           THUtils.Singleton<WalkingBombHealthbar>.Instance.FillAmount = value, 1,
                                       stunTime)
                               .OnComplete(DoMapping);
        }
    }

    private void DoMapping()
    {
        // set the damage and destruction thresholds for the UI Healthbar
        if (_currentPhase == 0)
        {
            THUtils.Singleton<WalkingBombHealthbar>.Instance.SetDamageMapping(
                _useAttackWhenHealthLower[1] / InitialHealth,
                _useAttackWhenHealthLower[0] / InitialHealth);
        }

        if (_currentPhase == 1)
        {
            THUtils.Singleton<WalkingBombHealthbar>.Instance.SetDamageMapping(
                _useAttackWhenHealthLower[2] / InitialHealth,
                _useAttackWhenHealthLower[1] / InitialHealth);
        }

        if (_currentPhase == 2)
        {
            THUtils.Singleton<WalkingBombHealthbar>.Instance.SetDamageMapping(0,
                                                                              _useAttackWhenHealthLower[2] /
                                                                              InitialHealth);
        }
    }

    /// <summary>
    /// Pushback is ignored.
    /// </summary>
    public override void DoPushback(float force){}
    #endregion
}
