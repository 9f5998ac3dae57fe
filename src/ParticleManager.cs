/*
 * Plays pooled particle effects from the particles SpawnPool. Each overload that takes a direction
 * builds a rotation and funnels into the rotation-based PlayEffect. That method spawns the effect,
 * sets its scale and seed, and restarts it.
 */
using PathologicalGames;
using THUtils;
using UnityEngine;

public class ParticleManager : Singleton<ParticleManager> {

	private SpawnPool _pool;

	private void Start() {
		// The pool is fetched in Start, so PlayEffect needs Start to have run first.
		_pool = PoolManager.Particles;
	}

	public ParticleSystem PlayEffect(ParticleSystem particlePrefab, Vector3 position, Quaternion rotation, Transform parent = null, Vector3 scaling = new Vector3()) {
		if (particlePrefab == null) {
			return null;
		}
		ParticleSystem particleSystem = _pool.Spawn(particlePrefab, position, rotation, parent).GetComponentInChildren<ParticleSystem>();
		// A zero vector, the default, means unscaled. The scale is always overwritten, so a reused
		// instance does not keep an earlier one.
		if (scaling != Vector3.zero) {
			particleSystem.transform.localScale = scaling;
		}
		else {
			particleSystem.transform.localScale = Vector3.one;
		}
		particleSystem.randomSeed = (uint)Random.Range(0, 10000000);
		// Simulate(0) restarts the system by default; Play(true) then starts it together with its
		// children.
		particleSystem.Simulate(0);
		particleSystem.Play(true);
		return particleSystem;
	}
	public ParticleSystem PlayEffect(ParticleSystem particlePrefab, Vector3 position, Vector3 lookDirection, Vector3 scaling = new Vector3()) {
		return PlayEffect(particlePrefab, position, lookDirection, Quaternion.identity, scaling);
	}
	
	public ParticleSystem PlayEffect(ParticleSystem particlePrefab, Vector3 position, Vector3 lookDirection, Quaternion rotationOffset, Vector3 scaling = new Vector3()) {
		Quaternion rotation;
		if (lookDirection == Vector3.zero) {
			rotation = Quaternion.identity;
		}
		else {
			// Up is the direction from the origin to the position, so the effect stands along that
			// outward line.
			rotation = Quaternion.LookRotation(lookDirection, position.normalized);
		}
		rotation *= rotationOffset;
		return PlayEffect(particlePrefab, position, rotation, scaling: scaling);
	}

	public void PlayEffectOnPlanetYUp(ParticleSystem particlePrefab, Vector3 position, Vector3 scaling = new Vector3()) {
		// Forward is the outward direction. The 90-degree X offset turns the effect's local Y onto
		// that direction.
		PlayEffect(particlePrefab, position, position, Quaternion.Euler(90, 0, 0), scaling);
	}
}
