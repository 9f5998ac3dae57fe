/*
 * Perk whose activation sets the global Berserker flag and starts berserk particles on the player,
 * exposing a per-lost-health damage factor.
 */
using UnityEngine;

public class Berserker : PerkBaseSingleton<Berserker> {

	[SerializeField] private float _damageMultiplierPerLostHealth = 0.01f;

	public float DamageMultiplierPerLostHealth {
		get { return _damageMultiplierPerLostHealth; }
	}

	public override void Activate() {
		GlobalModifier.Instance.Berserker = true;
		Player.Instance.SpawnBerserkParticles(THResources.Effects.FXBerserkerMode.Load().GetComponent<ParticleSystem>());
	}
}
