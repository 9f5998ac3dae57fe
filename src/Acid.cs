/*
 * Spawns pooled acid puddles that damage whatever stays inside them. Spawn skips spots that are
 * already covered, takes an instance from the pool and calls Init. Init orients the puddle on the
 * surface and schedules its deactivation and then its despawn. While the puddle is active,
 * OnTriggerStay applies damage scaled by frame time and triggers the shared burn and footstep
 * effects.
 */
using PathologicalGames;
using THUtils;
using UnityEngine;

public class Acid : MonoBehaviour
{
	private float _acidRadius;
	private int _damage;
	private float _timeToLive;
	private bool _active;

	public static void Spawn(int damage, float timeToLive, float acidRadius, Vector3 position, bool large = false)
	{
		// The test point is the position projected onto the sphere of PlanetMarker.Radius. If any
		// collider in layer mask 2048 overlaps it, no puddle spawns.
		if (Physics.CheckSphere(position.normalized * PlanetMarker.Radius, acidRadius, 2048))
		{
			return;
		}
		var acidPrefab = large ? THResources.Prefabs.AcidBig : THResources.Prefabs.Acid;
		var instance = PoolManager.Objects.Spawn(acidPrefab.Load()).GetComponent<Acid>();
		instance.Init(damage, timeToLive, acidRadius, position);
	}

	public void Init(int damage, float timeToLive, float acidRadius, Vector3 position)
	{
		_active = true;
		_acidRadius = acidRadius;
		_damage = damage;
		_timeToLive = timeToLive;

		transform.position = position;
		transform.localScale = _acidRadius.ToVector3();
		// LookAt points local forward outward from the planet centre. The 90° turn about X then
		// maps local up onto that outward direction.
		transform.LookAt(transform.position.normalized * PlanetMarker.Diameter);
		transform.rotation *= Quaternion.Euler(90, 0, 0);

		// After timeToLive the puddle stops dealing damage, then stays 2 more seconds before it is
		// despawned back to the pool.
		this.DelayExec(_timeToLive, () =>
		{
			_active = false;
			this.DelayExec(2, () => PoolManager.Objects.Despawn(transform));
		});
	}

	private void OnTriggerStay(Collider other)
	{
		if (!_active)
			return;
		var damagable =  other.GetComponent<IDamagable>();
		// The damage target may sit on the collider or on its attached rigidbody.
		if (damagable == null && other.attachedRigidbody != null)
		{
			damagable = other.attachedRigidbody.GetComponent<IDamagable>();
		}

		if (damagable != null)
			damagable.Damage(_damage*Time.deltaTime, other.transform.position, DamageType.Acid);

		// The burn effect fires for any collider in the trigger, including ones that take no
		// damage.
		Singleton<AcidBurnEffect>.Instance.DoAcidBurnEffect();

		if (damagable is PhysicsPlayer)
		{
			Singleton<PlayerFootstepManager>.Instance.SetFootstepsColorAcid();
		}
	}
}
