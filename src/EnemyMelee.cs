/*
 * Drives a melee enemy. On enable it fetches its child Animator and fires the appear trigger, if
 * one is set. Each attack damages the target's PhysicsPlayer by CustomValues[0], fires the jump
 * trigger and sets a one-unit stun. The _big and _small flags choose death scaling, and _big alone
 * also selects the larger hit and spawn effects.
 */
using THUtils;
using UnityEngine;

public class EnemyMelee : EnemyBase
{
    [SerializeField]
    private string _appearTrigger = "appear";
    [SerializeField]
    private string _jumpAnimTrigger;
    [SerializeField]
    private bool _big, _small;

    private Animator _animator;

    #region Properties
    protected override bool BlockLocalNodes
    {
        get { return false; }
    }

    protected override Vector3 DeathScaling
    {
        get
        {
            // _big is checked first, so it wins if both flags are set. If neither is set, the base
            // scaling is used.
            if (_big) return new Vector3(1.5f, 1.5f, 1.5f);
            if (_small) return new Vector3(0.6f, 0.6f, 0.6f);
            return base.DeathScaling;
        }
    }

    protected override ParticleSystem DeathParticlePrefab
    {
        get { return THResources.Effects.FXEnemyMeleeDeath.Load().GetComponent<ParticleSystem>(); }
    }

    protected override ParticleSystem DeathParticlePrefabOnGround
    { 
        get { return THResources.Effects.FXEnemyMeleeDeathDecal.Load().GetComponent<ParticleSystem>(); }
    }

    protected override ParticleSystem ProjectileHit
    {
        get
        {
            // Only _big matters here. A _small enemy gets the same goop effect as a normal one.
            return _big
                ? THResources.Effects.FXImpactGoopBig.Load().GetComponent<ParticleSystem>()
                : THResources.Effects.FXImpactGoop.Load().GetComponent<ParticleSystem>();
        }
    }

    public override ParticleSystem SpawnEffect
    {
        get
        {
            return _big
                ? THResources.Effects.FXEnemyMeleeSpawn.Load().GetComponent<ParticleSystem>()
                : THResources.Effects.FXEnemyMeleeSpawnSmall.Load().GetComponent<ParticleSystem>();
        }
    }
    #endregion

    protected override void OnEnable()
    {
        base.OnEnable();
        // Looked up on each enable, so Attack assumes OnEnable has already run.
        _animator = this.GetComponentInChildren<Animator>();
        // An empty trigger name skips the appear animation.
        if (!string.IsNullOrEmpty(_appearTrigger))
            _animator.SetTrigger(_appearTrigger);
    }

    protected override void Attack()
    {
        // Damage comes from the first entry of CustomValues and is applied from this enemy's
        // position.
        _target.GetComponent<PhysicsPlayer>().Damage(CustomValues[0], transform.position, DamageType.MeleeHit);
        _animator.SetTrigger(_jumpAnimTrigger);
        // Sets _stunTime to 1 after each hit.
        _stunTime = 1;
    }
}
