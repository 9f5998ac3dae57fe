/*
 * Stages a timed death for the boss jetpack. Die freezes the enemy, starts the death sounds and
 * chooses between a crater at its current spot and moving to a free spot. It records that choice
 * in the shared fields. After _deathAnimationLength a delayed call reports the kill and runs
 * OnDeactivate. OnDeactivate reads those same fields to spawn the crater with an explosion, or
 * else a lava impact, and then ends the audio. Unless the deactivation is a beam-out, OnDeactivate
 * relies on Die having run first. Without it, _spawnCrater is false and only the lava effect
 * plays.
 */
using AdvancedInspector;
using DG.Tweening;
using UnityEngine;
using THUtils;

public class EnemyJetpackBoss : EnemyJetpack
{
    /// <summary>
    /// Set by Die. It holds either the current position or the free spot returned by CraterManager,
    /// and it is read by OnDeactivate.
    /// </summary>
    Vector3 _craterPosition;
    /// <summary>
    /// The warning effect shown where the crater will appear. It is only set when a crater is
    /// prepared, which is why OnDeactivate checks it before stopping it.
    /// </summary>
    private ParticleSystem _warningParticle;
    /// <summary>
    /// True only when Die found the current position fit for a crater.
    /// </summary>
    private bool _spawnCrater;
    //// the length of the whole death animation
    [SerializeField] private float _deathAnimationLength = 3.125f;

    #region Properties

    protected override ParticleSystem DeathParticlePrefab
    {
        get { return THResources.Effects.FXEnemyBotShooterDeath.Load().GetComponent<ParticleSystem>(); }
    }

    protected override ParticleSystem DeathParticlePrefabOnGround
    {
        get { return THResources.Effects.FXEnemyBotShooterDeathDecal.Load().GetComponent<ParticleSystem>(); }
    }

    protected override ParticleSystem ProjectileHit
    {
        get { return THResources.Effects.FXImpactMetal.Load().GetComponent<ParticleSystem>(); }
    }

    public override ParticleSystem SpawnEffect
    {
        get { return THResources.Effects.FXTeleportationEnemyBig.Load().GetComponent<ParticleSystem>(); }
    }

    #endregion

    #region SFX

    /// <summary>
    /// _deathStart plays once when Die starts. _deathLoop loops and is attached to this transform
    /// until OnDeactivate stops it. _deathEnd plays in OnDeactivate.
    /// </summary>
    [SerializeField, Group("SFX")]
    private AudioClip _deathStart;
    [SerializeField, Group("SFX")]
    private AudioClip _deathLoop;
    [SerializeField, Group("SFX")]
    private AudioClip _deathEnd;

    #endregion

    #region override some methods

    /// <summary>
    /// A beam-out skips the crater, the impact effect and the death sounds. The warning particle is
    /// still stopped in every case.
    /// </summary>
    protected override void OnDeactivate(bool canSpawnPickup, DamageType damageType, bool beamOut = false,
        Vector3 damageDirection = default(Vector3))
    {
        if (!beamOut)
        {
            if (_spawnCrater)
            {
                CraterManager.Instance.SpawnCrater(_craterPosition, false);
                var craterRotation = transform.rotation;
                // Tilts the explosion rotation by -90 degrees around X from the enemy's own
                // rotation.
                craterRotation *= Quaternion.Euler(-90f, 0f, 0f);
                ParticleManager.Instance.PlayEffect(THResources.Effects.FXExplosionBomb.Load().GetComponent<ParticleSystem>(),
                    transform.position, craterRotation);
            }
            else
            {
                ParticleManager.Instance.PlayEffect(THResources.Effects.FXImpactLava.Load().GetComponent<ParticleSystem>(), transform.position,
                transform.position * 2f);
            }
            AudioManager.Instance.PlayEffect(_deathEnd, transform.position, false);
            AudioManager.Instance.StopLoopingEffect(_deathLoop);
        }

        if (_warningParticle)
        {
            _warningParticle.Stop();
        }

        base.OnDeactivate(canSpawnPickup, damageType, beamOut, damageDirection);
    }

    protected override void Die(DamageType damageType, Vector3 damageDirection)
    {
        // Making the boss unattackable first stops further damage from re-triggering death during
        // the animation.
        _isAttackable = false;

        _animator.SetTrigger("death");
        _stunTime = 100;
        State = EnemyState.Stun;
        _rigidbody.constraints = RigidbodyConstraints.FreezeAll;
        _isDead = true;

        AudioManager.Instance.PlayEffect(_deathStart, transform.position, false, null, 0);
        AudioManager.Instance.PlayEffect(_deathLoop, transform.position, true, transform, 0);

        Vector3 placeForCrater;
        // When the current position fits, the crater is prepared there and a warning effect is
        // scaled to CraterRadius. Otherwise the out value gives the free spot, and the body is
        // tweened there over half the animation. With the default 3.125 that is 1.5625 seconds,
        // and no crater is spawned.
        if (CraterManager.Instance.IsPositionOkForCrater(transform.position, out placeForCrater, true))
        {
            _craterPosition = transform.position;
            CraterManager.Instance.PrepareCrater(_craterPosition);
            _spawnCrater = true;
            _warningParticle = ParticleManager.Instance.PlayEffect(THResources.Effects.FXProjectileImpactWarning.Load().GetComponent<ParticleSystem>(),
          _craterPosition, _craterPosition * 2f, Quaternion.Euler(90, 0, 0));
            _warningParticle.transform.localScale = CraterManager.Instance.CraterRadius.ToVector3();
        }
        else
        {
            _craterPosition = placeForCrater;
            _spawnCrater = false;
            _rigidbody.DOMove(_craterPosition, _deathAnimationLength*0.5f);
        }

        GetComponentInChildren<EnemyHealthbar>().SetVisibility(false);

        // Runs after _deathAnimationLength seconds. The kill is reported before deactivation, and
        // deactivation passes canSpawnPickup as true.
        this.DelayExec(_deathAnimationLength, () =>
        {
            OnKilledByDamage(this);
            OnDeactivate(true, damageType, false, damageDirection);
        });
    }

    #endregion
}
