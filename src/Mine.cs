/*
 * Runs a pooled mine's life from spawn to explosion or removal. Entering the activation trigger
 * starts a single countdown. Entering the instant collider explodes it at once. Explode stops the
 * activation sound, deals radial damage, raises Exploded, may leave a crater and despawns. BeamOut
 * despawns with a teleport effect and no damage. OnEnable resets state, because instances are
 * reused.
 */
using System;
using System.Collections;
using PathologicalGames;
using THUtils;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Contains the spawnroutine for a mine. Sphere Collider as trigger has to be attached
/// </summary>
public class Mine : MonoBehaviour {
	[SerializeField] private int _damage = 30;
	[SerializeField] private float _explosionForce = 150;
	[SerializeField] private float _enemyMultiplier = 1;

	[FormerlySerializedAs("_damageCollider")]
	[SerializeField] private SphereCollider _activationTrigger;

	[SerializeField] private SphereCollider _instantExplodeCollider;

	[SerializeField] private float _explosionCountdownTime;
	[SerializeField] private float _explosionRadius = 25;
	[SerializeField] private float _craterSize;
	[SerializeField] private ParticleSystem _warningSignal;
	[SerializeField] private AudioClip _activation;
	[SerializeField] private AudioClip _explosion;
	[SerializeField] private Animator _animator;
	/// <summary>
	/// Blocks a second countdown when the trigger is entered again; cleared in OnEnable for reuse.
	/// </summary>
	private bool _primed;
	private float _timeRemaining;
	private AudioSource _activationSound;

	public event Action<Mine> Exploded;

	void Awake() {
		EventForwarder.Get(_activationTrigger.gameObject).onTriggerEnter += CountdownStart;
		EventForwarder.Get(_instantExplodeCollider.gameObject).onTriggerEnter += InstantExplode;
		// The warning particles scale with the damage radius; 25 gives a local scale of
		// (25,25,25).
		_warningSignal.transform.localScale = Vector3.one * _explosionRadius;
	}

	private void InstantExplode(GameObject go, Collider other) {
		Explode();
	}

	void OnEnable() {
		_animator.SetBool("shake", false);
		_primed = false;
		// Reset here because a despawned mine can return with a partly spent timer.
		_timeRemaining = _explosionCountdownTime;
		this.DelayExec(0, () => {
			Singleton<ParticleManager>.Instance.PlayEffectOnPlanetYUp(THResources.Effects.FXTeleportationEnemySmall.Load().GetComponent<ParticleSystem>(), transform.position);
		});
	}

	protected virtual void OnExploded() {
		Action<Mine> handler = Exploded;
		if (handler != null) {
			handler(this);
		}
	}

	private void CountdownStart(GameObject go, Collider other) {
		if (!_primed) {
			StartCoroutine(ExplodeCountdown());
		}
		// Set after the check, so only the first entry starts the coroutine.
		_primed = true;
	}

	public void BeamOut() {
		Singleton<ParticleManager>.Instance.PlayEffectOnPlanetYUp(THResources.Effects.FXTeleportationEnemySmall.Load().GetComponent<ParticleSystem>(), transform.position);
		_warningSignal.Stop();
		PoolManager.Objects.Despawn(transform);
	}

	private IEnumerator ExplodeCountdown() {
		_animator.SetBool("shake", true);
		_warningSignal.Play();
		_activationSound = Singleton<AudioManager>.Instance.PlayEffect(_activation, transform.position, false);
		// Uses scaled deltaTime, so a time scale of 0 freezes the countdown. With 2 seconds at 60
		// fps it runs about 120 frames.
		while (_timeRemaining > 0) {
			_timeRemaining -= Time.deltaTime;
			yield return null;
		}
		Explode();
	}

	void OnDrawGizmos() {
		Gizmos.DrawWireSphere(transform.position, _explosionRadius);
	}

	private void Explode() {
		if (_activationSound != null && _activationSound.isPlaying) {
			_activationSound.Stop();
		}
		Singleton<AudioManager>.Instance.PlayEffect(_explosion, transform.position);
		// Damages the Player, Ground and RocketTarget masks, scaling by _enemyMultiplier and
		// playing the mine explosion effect.
		DamageHelper.RadialDamageUniform(transform.position, _explosionRadius, _damage, Mask.Player | Mask.Ground | Mask.RocketTarget, THResources.Effects.FXExplosionMine.Load().GetComponent<ParticleSystem>(), 
			_explosionForce,_enemyMultiplier);
		// Raised before despawn so listeners, such as the spawner's list, drop the mine while it
		// is still valid.
		OnExploded();
		_warningSignal.Stop();
		CreateCrater();
		PoolManager.Objects.Despawn(transform);
	}

	private void CreateCrater() {
		// Zero or negative size skips the crater. The size value is only used as this switch.
		if (_craterSize > 0) {
			Singleton<CraterManager>.Instance.PrepareCrater(transform.position);
			Singleton<CraterManager>.Instance.SpawnCrater(transform.position);
		}
	}
}
