/*
 * Drives the player on a spherical planet: per-frame input and regeneration in Update, physics
 * movement, jetpack fuel and shooting in FixedUpdate, and crater, damage and death handling
 * through trigger callbacks and public calls. Jetpack(bool) is the single switch for jetpack
 * state; input, crater triggers, BlockInput, death and respawn all route through it, so its guards
 * decide whether a request takes effect. "Height" is the distance from the world origin, taken as
 * the planet centre, and _noMovementHeight (planet radius + 3) separates steerable ground movement
 * from being airborne. Death goes through DoDeath, which raises Died, while tutorial levels
 * respawn instead. TeleportPlayer hides and freezes the player, then restores it once the camera
 * is above.
 */
using System;
using System.Collections;
using DG.Tweening;
using Google2u;
using RALVONO.Weapons;
using THUtils;
using UnityEngine;

public class PhysicsPlayer : Singleton<PhysicsPlayer>, IDamagable
{
  [SerializeField] private int _health = 100;
  [SerializeField] private AudioClip _damageTakenSound;
  [SerializeField] private AudioClip _acidDamageTakenSound;
  [SerializeField] private AudioClip _jetpackActivate;
  [SerializeField] private AudioClip _jetpackDeactivate;
  [SerializeField] private AudioClip _jetpackActiveLoop;
  [SerializeField] private bool _autoActivateJetpack;
  [SerializeField] private MeshBar _jetpackTimeDisplay;
  [SerializeField] private ParticleSystem _jetpackFlames;
  [SerializeField] private Transform _weaponHolder;
  [SerializeField] private Google2u.GSWeapons.rowIds _startWeapon;

  /// <summary>
  /// Drone shield state: the collider's enabled flag marks the shield as up, and _droneShieldHealth
  /// absorbs hits while it is. Visuals are scaled to 0.01 when down and back to the scale saved in
  /// Awake when raised.
  /// </summary>
  [SerializeField] private Transform _droneShieldVisuals;
  [SerializeField] private Collider _droneShieldCollider;
  [SerializeField] private AudioClip _droneShieldHitSound;
  [SerializeField] private ParticleSystem _jetpackOverdriveParticle;
  [SerializeField] private ParticleSystem _combatJetpackParticle;
  [SerializeField] private ParticleSystem _droneShieldParticles;
  [SerializeField] private bool _debugDontShoot;
  [SerializeField] private ParticleSystem _acidBurnParticles;
  [SerializeField] private ParticleSystem _plantParticles;
  [SerializeField] private AudioClip _switchToDefaultWeapon;
  [SerializeField] private bool _debugInfiniteFuel;
  [SerializeField] private AudioClip _death;
  [SerializeField] private AudioClip _fallInCraterDeath;
  [SerializeField] private GameObject _shadow;
  /// <summary>
  /// Touchpad deflection, on a 0..1 scale from the pad centre, at which input reaches full speed;
  /// values past it are clamped to 1.
  /// </summary>
  [Range(0.1f, 1f)] [SerializeField] private float _maxSpeedAt = 0.7f;
  /// <summary>
  /// Auto-jetpack turns on at or above this deflection and off below _autoJetackOff; the gap
  /// between 0.8 and 0.7 keeps it from toggling every step near one threshold.
  /// </summary>
  [Range(0.1f, 1f)] [SerializeField] private float _autoJetackOn = 0.8f;
  [Range(0.1f, 1f)] [SerializeField] private float _autoJetackOff = 0.7f;
  [SerializeField] private float _maxJetpackTime = 5f;
  [SerializeField] private float _jetpackSpeedMultiplier = 2f;
  [SerializeField] private float _jetpackRegenFactor = 0.5f;
  [SerializeField] private float _jetpackRegenDelay = 1f;
  [SerializeField] private float _jetpackStopDelay = 0.2f;
  [SerializeField] private float _continousDamageAudioEffectDelay = 1.5f;
  [SerializeField] private float _afterDieAcceleration;

  public float gravity = 10f;
  public float jumpHeight = 2f;
  public float maxVelocityChange = 10f;
  public float speed = 10f;

  public RALVONO.Weapons.WeaponBase ActiveWeapon;
  public System.Action<RALVONO.Weapons.WeaponBase> OnEquipWeapon;

  private bool grounded;
  private Rigidbody _rigidBody;
  private float _currentHealth;
  private float _jetpackTimeRemaining;
  private bool _jetpackActive;
  private bool _isFallingInCrater;
  private Animator _animator;
  private bool _blockInput;
  private bool _dead;
  private float _lastDamageTime;
  private float _droneShieldHealth;
  private Vector3 _droneShieldNormalScale;
  private double _lastContinuousHitSoundTime;
  private Vector3 _jetpackActivatedPosition;
  private bool _playerMovedSinceJetpack;
  private float _jetpackIdleTime;
  private float _jetpackDeactivatedTime;
  private bool _lastJetpackActivationFromCrater;
  private bool _debugInvincible;
  private float _noMovementHeight;
  private float _deactivateAcidBurnParticlesDelay;
  /// <summary>
  /// Count of crater trigger volumes currently overlapped, so overlapping craters are tracked
  /// correctly; IsInCrater is true while it is above zero.
  /// </summary>
  private int _inCrater;
  private bool _combatJetpackEnabled;
  /// <summary>
  /// Fixed buffer for the non-allocating overlap query in CheckPlants.
  /// </summary>
  private Collider[] _plantColliders = new Collider[20];
  private ParticleSystem _playerHurtEffect;
  private bool _inAir;
  private float _lastJetpackAttackTime;

  public event Action Died;

  public Vector3 CurrentVelocity
  {
    get { return _rigidBody.velocity; }
  }

  public float Health
  {
    get { return _currentHealth; }
  }

  public bool InAir
  {
    get { return _inAir; }
  }

  public float InitialHealth
  {
    // Returns MaxHealth, so it includes the global health bonus at the time of the call.
    get { return MaxHealth; }
  }

  public bool IsDead
  {
    // Based on health alone; _dead is the separate flag set by DoDeath, and the two can differ,
    // for example in tutorials where DoDeath respawns instead.
    get { return _currentHealth <= 0f; }
  }

  public bool IsFallingInCrater
  {
    get { return _isFallingInCrater; }
  }

  public bool IsInCrater
  {
    get { return _inCrater > 0; }
  }

  public bool JetpackActive
  {
    get { return _jetpackActive; }
  }

  public MeshBar JetpackTimeDisplay
  {
    get { return _jetpackTimeDisplay; }
  }

  public float JetpackTimeRemaining
  {
    get { return _jetpackTimeRemaining; }
  }

  public int MaxHealth
  {
    // Base health plus the global bonus, read on every access, so a bonus change alters the cap
    // immediately without changing current health.
    get { return _health + SingletonAutoInstance<GlobalModifier>.Instance.AdditionalHealthPoints; }
  }

  public float MaxJetpackTime
  {
    get { return _maxJetpackTime * SingletonAutoInstance<GlobalModifier>.Instance.JetpackFuelMultiplier; }
  }

  public bool PlayerInAir
  {
    get
    {
      // Uses the same threshold as FixedUpdate: above planet radius + 3, ground movement and
      // shooting are skipped.
      return transform.position.magnitude > _noMovementHeight;
    }
  }

  public bool BlockInput
  {
    get { return _blockInput; }
    set
    {
      // Any change to BlockInput while the jetpack is on first asks Jetpack(false) to turn it off;
      // over a crater with fuel left, that request is refused and the jetpack stays on.
      if (_jetpackActive && value != _blockInput)
      {
        Jetpack(false);
      }

      _blockInput = value;
    }
  }

  public bool JetpackTankWasEmpty
  {
    // Set only when fuel ran out during flight; nothing in this class resets it.
    get; private set;
  }


  protected override void Awake()
  {
    base.Awake();
    _rigidBody = GetComponent<Rigidbody>();
    // Rotation is frozen and gravity disabled because the body's orientation and radial pull are
    // handled by this and other code, not by Unity's world-down gravity.
    _rigidBody.freezeRotation = true;
    _rigidBody.useGravity = false;
    // Filled from MaxHealth, so any health bonus present at Awake is included from the start.
    _currentHealth = MaxHealth;
    // Passing false re-enables collisions between the Player and Craters layers, so crater
    // triggers reach OnTriggerEnter.
    Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Craters"), false);

    _jetpackTimeRemaining = MaxJetpackTime;
    _animator = GetComponentInChildren<Animator>();
    _droneShieldCollider.enabled = false;
    _droneShieldNormalScale = _droneShieldVisuals.localScale;
    _droneShieldVisuals.localScale = 0.01f.ToVector3();
    // The starting weapon is spawned here, so ActiveWeapon exists before the first FixedUpdate
    // calls TryShootPlayer on it.
    EquipWeapon(_startWeapon);
  }

  private void OnEnable()
  {
    // The plant check restarts each time the component is enabled.
    StartCoroutine(CheckPlants());
  }

  private void Start()
  {
    if (WaveManager.Instance != null)
    {
      WaveManager.Instance.WaveStart += OnWaveStart;
      WaveManager.Instance.WaveWarmup += OnWaveWarmup;
    }

    _noMovementHeight = PlanetMarker.Radius + 3;
    _playerHurtEffect = THResources.Effects.FXImpactBlood.Load().GetComponent<ParticleSystem>();
  }

  private void Update()
  {
    // Each acid hit resets this delay to 0.2 s, so the burn particles keep playing under repeated
    // acid damage and stop 0.2 s after the last hit.
    if (_deactivateAcidBurnParticlesDelay > 0)
    {
      _deactivateAcidBurnParticlesDelay -= Time.deltaTime;

      if (_deactivateAcidBurnParticlesDelay <= 0)
      {
        _acidBurnParticles.Stop();
      }
    }

    if (_combatJetpackEnabled)
    {
      _combatJetpackParticle.transform.LookAt(transform.position + _rigidBody.velocity, transform.up.normalized);
    }

    // Once dead or falling into a crater, jetpack input and health regeneration stop for the rest
    // of the frame.
    if (_dead || _isFallingInCrater)
    {
      return;
    }

    if (!BlockInput)
    {
      if (GvrController.ClickButtonDown || Input.GetButtonDown("Jump"))
      {
        // Google controller click or desktop jetpack key "Jump" (space)
        if (!JetpackActive)
        {
          Jetpack(true);
        }
        else if (JetpackActive)
        {
          Jetpack(false);
        }
      }
    }

    // Regeneration starts only after HealthRegenDelay seconds without damage, then moves toward
    // MaxHealth at HealthRegenSpeed points per second without overshooting it.
    if (SingletonAutoInstance<GlobalModifier>.Instance.HealthRegen && Time.time - _lastDamageTime > PerkBaseSingleton<HealthRegen>.Instance.HealthRegenDelay && _currentHealth < MaxHealth)
    {
      _currentHealth = Mathf.MoveTowards(_currentHealth, MaxHealth, Time.deltaTime * PerkBaseSingleton<HealthRegen>.Instance.HealthRegenSpeed);
    }
  }

  private void FixedUpdate()
  {
    if (_dead || _isFallingInCrater)
    {
      // After death or while falling into a crater, the body is pulled toward the planet centre by
      // _afterDieAcceleration and all other physics logic is skipped.
      _rigidBody.AddForce(-transform.position.normalized * _afterDieAcceleration, ForceMode.Acceleration);
      return;
    }

    var heightDistance = transform.position.magnitude;
    // The walk animation speed is zero while flying or above ground height.
    _animator.SetFloat("speed", JetpackActive || heightDistance > _noMovementHeight ? 0f : _rigidBody.velocity.magnitude);

    // jetpack is active: decrease jetpack energy
    if (!BlockInput && JetpackActive && Time.timeScale >= 0.2f)
    {
      // Fuel drains only after the player has moved more than 2 units from where the jetpack was
      // switched on, since the squared distance is compared with 4. Hovering in place costs
      // nothing.
      if (Vector3.SqrMagnitude(_jetpackActivatedPosition - transform.position) > 4f)
      {
        _playerMovedSinceJetpack = true;
      }

      if (_playerMovedSinceJetpack && !_debugInfiniteFuel)
      {
        // In FixedUpdate, deltaTime is the fixed step, so fuel drops by one second per simulated
        // second; the timeScale check above stops drain when the game is slowed below 0.2.
        _jetpackTimeRemaining = Mathf.MoveTowards(JetpackTimeRemaining, 0f, Time.deltaTime);
      }

      // auto-disable jetpack
      if (JetpackTimeRemaining <= 0)
      {
        JetpackTankWasEmpty = true;
        Jetpack(false);
      }
    }

    if (TutorialManager.LevelIsTutorial || !BlockInput)
    {
      // Refuelling waits _jetpackRegenDelay seconds after the last deactivation. For example, with
      // factor 0.5, refuel speed 1 and a 5 s tank, an empty tank refills in 10 s.
      if (!_jetpackActive && JetpackTimeRemaining < MaxJetpackTime && TutorialManager.ShouldRechargeJetpack && Time.time > _jetpackDeactivatedTime + _jetpackRegenDelay)
      {
          _jetpackTimeRemaining = Mathf.MoveTowards(JetpackTimeRemaining, MaxJetpackTime, Time.deltaTime * _jetpackRegenFactor *  SingletonAutoInstance<GlobalModifier>.Instance.JetpackRefuelSpeed);
      }
    }  

    if (heightDistance <= _noMovementHeight)
    {
        // player controlled movement
        _inAir = false;   
        // Touch position is mapped from 0..1 to -1..1 around the pad centre. For example, (0.9,
        // 0.5) becomes (0.8, 0), whose magnitude of 0.8 meets the default auto-on threshold.
        var direction = (GvrController.TouchPos - new Vector2(0.5f, 0.5f)) * 2;
        float zAxis, xAxis;
        if (BlockInput)
        {
          zAxis = 0;
          xAxis = 0;

          if (_jetpackActive)
          {
            Jetpack(false);
          }
        }
        else
        {
          var distance = direction.magnitude;

          if (GvrController.IsTouching && _autoActivateJetpack)
          {
            if (distance >= _autoJetackOn && !_jetpackActive)
            {
              Jetpack(true);
            }
            if (distance < _autoJetackOff && _jetpackActive)
            {
              Jetpack(false);
            }
          }

          // Both axes are remapped from ±_maxSpeedAt and then clamped to ±1 below, so deflection
          // past _maxSpeedAt gives full speed.
          direction = new Vector2(direction.x.Remap(-_maxSpeedAt, _maxSpeedAt, -1, 1), direction.y.Remap(-_maxSpeedAt, _maxSpeedAt, -1, 1));

          zAxis = -Mathf.Clamp(direction.y, -1, 1);
          xAxis = -Mathf.Clamp(direction.x, -1, 1);

          // Releasing the touchpad zeroes movement and turns the jetpack off.
          if (!GvrController.IsTouching)
          {
            zAxis = 0f;
            xAxis = 0f;

            if (_jetpackActive)
            {
              Jetpack(false);
            }
          }
        }

        // The input axes are placed into local x and z as written, with y left zero, and the
        // vector is clamped to length 1 so diagonal input is no faster than straight input.
        var targetVelocity = Vector3.ClampMagnitude(new Vector3(zAxis, 0, xAxis), 1f);

        targetVelocity *= speed;

        if (JetpackActive)
        {
          targetVelocity *= _jetpackSpeedMultiplier * SingletonAutoInstance<GlobalModifier>.Instance.JetpackSpeed;
        }
        else
        {
          targetVelocity *= SingletonAutoInstance<GlobalModifier>.Instance.PlayerSpeed;
        }

        // Apply a force that attempts to reach our target velocity
        var velocity = transform.InverseTransformVector(_rigidBody.velocity);
        // Difference between the target and current local velocity, clamped per axis to
        // ±maxVelocityChange. With the default 10, a target of 10 from rest is reached in one
        // step. Local y is zeroed, so radial motion such as falling is left to other forces.
        var velocityChange = targetVelocity - velocity;
        velocityChange.x = Mathf.Clamp(velocityChange.x, -maxVelocityChange, maxVelocityChange);
        velocityChange.z = Mathf.Clamp(velocityChange.z, -maxVelocityChange, maxVelocityChange);
        velocityChange.y = 0;
        _rigidBody.AddRelativeForce(velocityChange, ForceMode.VelocityChange);
        // Walk direction is updated only for input above 0.1 in total, so the facing does not snap
        // while the stick is nearly centred.
        if (Mathf.Abs(zAxis) + Mathf.Abs(xAxis) > .1f)
        {
          var walkDirection = transform.TransformVector(targetVelocity);
          Player.Instance.SetWalkDirection(transform.position + walkDirection);
        }

        // display shoot animation
        if (!_debugDontShoot && ActiveWeapon.TryShootPlayer())
        {
          switch(ActiveWeapon.WeaponType)
          {
            case GSWeapons.rowIds.Shotgun:
              _animator.SetTrigger("shootHeavy");
              break;

            default:
              _animator.SetTrigger("shoot");
              break;
          }
        }
      }
      else
      {
        _inAir = true;
        var velocity = transform.InverseTransformVector(_rigidBody.velocity);

        // player fell too far away
        if (heightDistance > 119)
        {
          // Above 119 units from the centre, the position is pinned back to radius 119.
          _rigidBody.position = transform.position.normalized * 119;

          // remove the falling speed, if any
          if (velocity.y > 0)
          {
            // Only a positive local y velocity, away from the centre, is cancelled, so the player
            // cannot keep rising past the limit.
            _rigidBody.AddRelativeForce(0, -velocity.y, 0, ForceMode.VelocityChange);
          }
        }
      }

    // Cleared every physics step and set again by OnCollisionStay while contact persists.
    grounded = false;
  }

  private void OnCollisionStay()
  {
    grounded = true;
  }

  private void OnTriggerEnter(Collider other)
  {
    if (other.gameObject.layer == LayerMask.NameToLayer("Craters"))
    {
      _inCrater++;

      if (!IsFallingInCrater)
      {
        // Entering a crater with fuel tries to auto-start the jetpack. Jetpack refuses below 0.5 s
        // of fuel, so with, say, 0.3 s left the check below still sends the player into the
        // crater.
        if (JetpackTimeRemaining > 0 && !_jetpackActive)
        {
          Jetpack(true, true);
        }

        if (!_jetpackActive)
        {
          FallInCrater();
        }
      }
    }
  }

  private void OnTriggerExit(Collider other)
  {
    if (other.gameObject.layer == LayerMask.NameToLayer("Craters"))
    {
      _inCrater--;

      // auto-disable jetpack
      if (_inCrater == 0 && _jetpackActive && _lastJetpackActivationFromCrater)
      {
        // Once the last overlapping crater is left, a crater-started jetpack is turned off after
        // 0.5 s. If the player is over a crater again by then with fuel left, Jetpack refuses.
        this.DelayExec(0.5f, () => Jetpack(false));
      }
    }
  }

  public void EnableJetpackOverdriveParticles()
  {
    _jetpackOverdriveParticle.gameObject.SetActive(true);
  }

  public void EnableCombatJetpackParticles()
  {
    _combatJetpackEnabled = true;
    _combatJetpackParticle.gameObject.SetActive(true);
  }

  public void Damage(float damage, Vector3 damageOrigin, DamageType damageType, bool continuous = false, Vector3 direction = new Vector3())
  {
    // No damage while input is blocked, for example during teleport, while invincible, or after
    // death.
    if (BlockInput || _debugInvincible || _dead)
    {
      return;
    }

    if (WaveManager.Instance && !WaveManager.Instance.AllowPlayerDamage)
    {
      return;
    }

    if (WaveManager.Instance != null)
    {
      damage = damage * WaveManager.Instance.GlobalDamageMultiplier;
    }

    _lastDamageTime = Time.time;
    AudioClip clip;

    // While the shield is up it takes the whole hit. Damage beyond its remaining health is not
    // passed on to player health, and the shield drops when its health reaches zero.
    if (_droneShieldCollider.enabled)
    {
      _droneShieldHealth -= damage;

      if (_droneShieldHealth <= 0)
      {
        _droneShieldVisuals.DOScale(0.01f, 0.5f).SetEase(Ease.InElastic);
        _droneShieldCollider.enabled = false;
        _droneShieldParticles.Stop();
      }

      clip = _droneShieldHitSound;

      if (damageType == DamageType.MeleeHit || damageType == DamageType.Default)
      {
        // The shield impact effect is placed on the shield surface at radius + 5, oriented toward
        // the damage source.
        ParticleManager.Instance.PlayEffect(THResources.Effects.FXShieldImpact.Load().GetComponent<ParticleSystem>(), transform.position.normalized * (PlanetMarker.Radius + 5), damageOrigin - transform.position);
      }
    }
    else
    {
      clip = _damageTakenSound;

      SkyboxMaterialHelper.Instance.DoHurtEffect();

      if (damageType == DamageType.MeleeHit || damageType == DamageType.Default)
      {
        ParticleManager.Instance.PlayEffect(_playerHurtEffect, damageOrigin, -direction);
      }

      if (damageType == DamageType.Acid)
      {
        clip = _acidDamageTakenSound;
        _acidBurnParticles.Play();
        _deactivateAcidBurnParticlesDelay = 0.2f;
      }

      _currentHealth -= damage;

      if (TutorialManager.LevelIsTutorial)
      {
        // In tutorials health never drops below 10. For example, a 30-point hit at 25 health
        // leaves 10, so the death check below does not fire from damage.
        _currentHealth = Mathf.Max(10, _currentHealth);
      }

      if (_currentHealth <= 0)
      {
        DoDeath(true, damageOrigin);
      }
    }

    // Single hits always play the sound and hurt animation. Continuous damage does so at most once
    // per _continousDamageAudioEffectDelay seconds, while health is still reduced on every call.
    if (!continuous)
    {
      _animator.SetTrigger("hurt");
      AudioManager.Instance.PlayEffect(clip, transform.position);
    }
    else if (Time.time - _lastContinuousHitSoundTime > _continousDamageAudioEffectDelay)
    {
      _lastContinuousHitSoundTime = Time.time;
      AudioManager.Instance.PlayEffect(clip, transform.position);
      _animator.SetTrigger("hurt");
    }
  }

  public void AddHealth(int amount)
  {
    // Capped at MaxHealth; a negative amount lowers health without any death check.
    _currentHealth = Mathf.Min(MaxHealth, _currentHealth + amount);
  }

  public void EquipWeapon(Google2u.GSWeapons.rowIds type)
  {
    if (ActiveWeapon != null)
    {
      // The previous weapon is despawned before the replacement is spawned, so only one is held at
      // a time.
      ActiveWeapon.Despawn();
    }

    ActiveWeapon = RALVONO.Weapons.WeaponSettings.Instance.SpawnWeaponInstance(type, true, this.transform);
    // The new weapon is reparented under the weapon holder with zero local position and rotation,
    // then subscribers are notified.
    ActiveWeapon.transform.parent = _weaponHolder.transform;
    ActiveWeapon.transform.localPosition = Vector3.zero;
    ActiveWeapon.transform.localRotation = Quaternion.identity;

    if (OnEquipWeapon != null)
    {
      OnEquipWeapon(ActiveWeapon);
    }
  }

  public void EquipStandardWeapon()
  {
    AudioManager.Instance.PlayEffect(_switchToDefaultWeapon, this.transform.position);
    EquipWeapon(_startWeapon);
  }

  public void FullHeal()
  {
    _currentHealth = MaxHealth;
  }

  public void Jetpack(bool enable, bool autoCraterActivated = false)
  {
    // Repeat requests for the current state return early, so sounds and effects are not replayed.
    if (enable && _jetpackActive)
    {
      return;
    }

    if (!enable && !_jetpackActive)
    {
      return;
    }

    // Activation needs at least 0.5 s of fuel, which stops rapid on/off use with a nearly empty
    // tank.
    if (enable && JetpackTimeRemaining < 0.5f)
    {
      // don't enable jetpack from under half a second
      return;
    }

    // deactivate jetpack
    if (!enable)
    {
      // player can't stop jetpacking into a crater
      if (Physics.CheckSphere(transform.position, 1, LayerMask.GetMask("Craters"), QueryTriggerInteraction.Collide))
      {
        // fuel remaining: keep the jetpack active over the crater
        if (JetpackTimeRemaining > 0)
        {
          return;
        }

        FallInCrater();
      }

      _jetpackDeactivatedTime = Time.time;
    }

    // Activation and deactivation both reset the movement anchor, so fuel drain after a restart
    // waits for 2 units of movement again.
    _jetpackActivatedPosition = transform.position;
    _playerMovedSinceJetpack = false;
    _jetpackIdleTime = 0;
    AudioManager.Instance.PlayEffect(enable ? _jetpackActivate : _jetpackDeactivate, this.transform.position);
    _jetpackActive = enable;

    if (enable)
    {
      _lastJetpackActivationFromCrater = false;

      if (autoCraterActivated)
      {
        _lastJetpackActivationFromCrater = true;
      }

      AudioManager.Instance.PlayEffect(_jetpackActiveLoop, transform.position, true, transform);

      // With the jetpack-attack perk, each activation outside the cooldown sets off a radial
      // explosion against the enemy layers, parented to the player so it moves with them.
      if (SingletonAutoInstance<GlobalModifier>.Instance.JetpackAttack && Time.time - _lastJetpackAttackTime > PerkBaseSingleton<JetpackAttack>.Instance.Cooldown)
      {
        var explosion = DamageHelper.RadialDamageExplosion(transform.position, PerkBaseSingleton<JetpackAttack>.Instance.ExplosionRadius, PerkBaseSingleton<JetpackAttack>.Instance.Damage, LayerMask.GetMask("Enemy", "EnemyOnPath", "BigEnemy", "BigEnemyOnPath"), PerkBaseSingleton<JetpackAttack>.Instance.ParticlePrefab, PerkBaseSingleton<JetpackAttack>.Instance.ExplosionForce);
        explosion.transform.SetParent(this.transform);
        _lastJetpackAttackTime = Time.time;
      }

      _jetpackFlames.Play();
      _jetpackOverdriveParticle.Play();
      _jetpackOverdriveParticle.transform.localScale = 0.01f.ToVector3();
      _jetpackOverdriveParticle.transform.DOScale(Vector3.one, 0.1f);

      if (_combatJetpackEnabled)
      {
        _combatJetpackParticle.Play();
      }

      if (SingletonAutoInstance<GlobalModifier>.Instance.JetpackTouchDamage > 0)
      {
        // With touch damage active, the player moves to the combat-jetpack layer. Deactivation
        // always restores the Player layer.
        this.gameObject.layer = LayerMask.NameToLayer("Player_CombatJetpack");
      }
    }

    else
    {
      this.gameObject.layer = LayerMask.NameToLayer("Player");
      _jetpackFlames.Stop();
      _jetpackOverdriveParticle.Stop();
      _jetpackOverdriveParticle.transform.DOScale(0.01f, 0.3f);

      if (_combatJetpackEnabled)
      {
        _combatJetpackParticle.Stop();
      }

      AudioManager.Instance.StopLoopingEffect(_jetpackActiveLoop);
    }
  }

  public void RefillJetpackFuel()
  {
    _jetpackTimeRemaining = MaxJetpackTime;
  }

  public void EmptyJetpack()
  {
    _jetpackTimeRemaining = 0;
  }

  public void TeleportPlayer(Vector3 targetPosition, Quaternion rotation, bool blockInputAfterRespawn)
  {
    transform.position = targetPosition;
    transform.rotation = rotation;
    // The body is made kinematic and the player visuals and HUD are hidden. Setting BlockInput
    // first turns off an active jetpack through the setter.
    _rigidBody.isKinematic = true;
    Player.Instance.gameObject.SetActive(false);
    PlayerHealthDisplay.Instance.gameObject.SetActive(false);
    JetpackBar.Instance.gameObject.SetActive(false);
    BlockInput = true;
    UnityEngine.Physics.IgnoreCollision(GetComponent<Collider>(), PlanetMarker.Instance.GetComponent<Collider>(), false);

    // Restoration waits until the camera reports being above the player, then another 0.2 s after
    // the teleport particle, before re-enabling physics, input and HUD and resetting state in
    // TutorialRespawn.
    this.DelayUntil(() => CameraAbovePlayer.Instance.IsAbovePlayer, () =>
    {
      TutorialManager.Instance.SpawnTeleportParticle(Player.Instance.transform.position);

      this.DelayExec(0.2f, () =>
      {
        Player.Instance.gameObject.SetActive(true);
        BlockInput = blockInputAfterRespawn;
        _isFallingInCrater = false;
        _rigidBody.isKinematic = false;
        _rigidBody.constraints = RigidbodyConstraints.FreezeRotation;

        TutorialManager.Instance.OnRespawnPlayer();
        PlayerHealthDisplay.Instance.gameObject.SetActive(true);
        JetpackBar.Instance.gameObject.SetActive(true);
        TutorialRespawn();
      });
    });
  }

  public void OnWaveWarmup(int i)
  {
    // The shield is raised only when the global drone-shield modifier is on, refilling its health
    // to the perk value at each warmup.
    if (SingletonAutoInstance<GlobalModifier>.Instance.DroneShield)
    {
      _droneShieldVisuals.DOScale(_droneShieldNormalScale, 0.5f).SetEase(Ease.InOutSine);
      _droneShieldHealth = PerkBaseSingleton<DroneShield>.Instance.ShieldHealth;
      _droneShieldCollider.enabled = true;
      _droneShieldParticles.Play();
    }
  }

  public void TutorialSetHealth()
  {
    // Only at full health, 5 points are removed. For example, 100 of 100 becomes 95; below full,
    // nothing changes.
    if (Health >= MaxHealth)
    {
      _currentHealth -= 5;
    }
  }

  protected virtual void OnDied()
  {
    var handler = Died;
    if (handler != null) handler();
  }

  private IEnumerator CheckPlants()
  {
    while (true)
    {
      var inPlant = false;
      var size = 0f;
      // The Destroyable layer is queried; only the first 20 colliders fit the buffer and the first with a
      // PlantMarker sets particle size.
      var colliderCount = Physics.OverlapSphereNonAlloc(transform.position, 2, _plantColliders, 1 << (int)THLayers.Destroyable);

      for (var i = 0; i < colliderCount; i++)
      {
        if (_plantColliders[i].GetComponent<PlantMarker>())
        {
          inPlant = true;
          size = _plantColliders[i].transform.lossyScale.x;
          break;
        }
      }

      if (inPlant)
      {
        _plantParticles.startSize = size;
        _plantParticles.Play();
      }
      else
      {
        _plantParticles.Stop();
      }

      // The plant overlap is polled every 0.2 s rather than every frame; particles take the x
      // scale of the first plant found and stop when none is in range.
      yield return new WaitForSeconds(.2f);
    }
  }

  private void OnWaveStart(int i)
  {

  }

  private void FallInCrater()
  {
    _isFallingInCrater = true;

    _animator.applyRootMotion = true;
    _animator.SetBool("fallInCrater", true);
    // All position and rotation axes are frozen so the root-motion fall animation controls the
    // player. _isFallingInCrater also makes Update and FixedUpdate skip input and movement.
    _rigidBody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;

    AudioManager.Instance.StopLoopingEffect(_jetpackActiveLoop);
    AudioManager.Instance.PlayEffect(_fallInCraterDeath, this.transform.position);

    this.DelayExec(0.2f, () => _shadow.SetActive(false));
    this.DelayExec(0.4f, () => ParticleManager.Instance.PlayEffect(THResources.Effects.FXImpactLava.Load().GetComponent<ParticleSystem>(), transform.position.normalized * PlanetMarker.LavaRadius, transform.position));
    // The sequence runs on delays: shadow hidden at 0.2 s, lava effect at 0.4 s, and death at 2 s,
    // which in tutorials respawns instead.
    this.DelayExec(2f, () => DoDeath(false));
  }

  private void DoDeath(bool fromDamage, Vector3 damageOrigin = default(Vector3))
  {
    // Tutorial deaths respawn through TutorialManager before the _dead check, so they neither set
    // _dead nor raise Died.
    if (TutorialManager.LevelIsTutorial)
    {
      TutorialManager.Instance.RespawnPlayer(false, false, false);
      return;
    }

    if (_dead)
    {
      return;
    }

    // Only damage deaths turn off the jetpack, face the damage origin and play the death
    // animation. Crater deaths already did their own audio and animation in FallInCrater.
    if (fromDamage)
    {
      Jetpack(false);
      AudioManager.Instance.StopLoopingEffect(_jetpackActiveLoop);
      AudioManager.Instance.PlayEffect(_death, this.transform.position);

      Player.Instance.ForceLookAt(damageOrigin);

      _animator.applyRootMotion = true;
      // The death flag is set through a zero-second delayed call, not directly in this call.
      this.DelayExec(0f, () => _animator.SetBool("death", true));
    }

    Player.Instance.HideRangeIndicators();
    // Health is forced to zero so IsDead agrees with _dead even for crater deaths, and Died is
    // raised only after _dead is set.
    _currentHealth = 0;
    _dead = true;
    _animator.SetFloat("speed", 0);

    Debug.Log("PLAYER DEAD!");

    OnDied();

    PlayerHealthDisplay.Instance.gameObject.SetActive(false);
    JetpackBar.Instance.gameObject.SetActive(false);
  }

  /// <summary>
  /// jump, don't fly
  /// </summary>
  private float CalculateJumpVerticalSpeed()
  {
    // From the jump height and gravity we deduce the upwards speed for the character to reach at the apex.
    return Mathf.Sqrt(2 * jumpHeight * gravity);
  }


  private void TutorialRespawn()
  {
    // Respawn restores full health including bonuses and a full tank. The Jetpack(false) call does
    // nothing if the jetpack is already off.
    _currentHealth = InitialHealth;
    Jetpack(false);
    _dead = false;

    _shadow.SetActive(true);
    Player.Instance.ResetForceLookAt();
    Player.Instance.ActivateRangeIndicators();
    _animator.applyRootMotion = false;
    _animator.SetBool("death", false);
    _animator.SetBool("fallInCrater", false);
    // The animator's transform is reset because root motion from the death or crater animation may
    // have moved it away from the player's origin.
    _animator.transform.localPosition = Vector3.zero;
    _animator.transform.localRotation = Quaternion.identity;
    _jetpackTimeRemaining = MaxJetpackTime;
  }
}
