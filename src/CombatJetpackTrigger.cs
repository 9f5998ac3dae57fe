/*
 * Deals jetpack touch damage. The trigger collider is on only while the jetpack is active and the
 * global touch damage is above zero. An enemy that enters it takes that damage and, if it
 * survives, gets pushed back.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class CombatJetpackTrigger : MonoBehaviour
{
	private Collider _collider;

	private void OnEnable()
	{
		_collider = GetComponent<Collider>();
	}

	private void Update()
	{
		// This is checked again every frame, so the trigger switches off as soon as the jetpack
		// stops or the touch damage drops to zero.
		_collider.enabled = THUtils.Singleton<PhysicsPlayer>.Instance.JetpackActive && THUtils.SingletonAutoInstance<GlobalModifier>.Instance.JetpackTouchDamage > 0;
	}

	private void OnTriggerEnter(Collider other)
	{
		var layer = other.gameObject.layer;
		if (
				layer == (int)THLayers.Enemy || 
				layer == (int)THLayers.EnemyOnPath || 
				layer == (int)THLayers.BigEnemy ||
				layer == (int)THLayers.BigEnemyOnPath
			)
		{
			EnemyBase enemy = other.GetComponentInParent<EnemyBase>();
			if (enemy == null) return;
			enemy.Damage(THUtils.SingletonAutoInstance<GlobalModifier>.Instance.JetpackTouchDamage, transform.position, DamageType.MeleeHit);
			if (!enemy.IsDead)
			{
				enemy.DoPushback(PerkBaseSingleton<CombatJetpack>.Instance.EnemyPushForce);
			}
		}
	}
}
