/*
 * Heals the player by Amount on collect. Collection is refused only when the player is alive and
 * already at full health.
 */
using UnityEngine;

namespace RALVONO.Pickup
{
	public class HealthPickup : PickupBase
	{
		public int Amount { get; set; }

		protected override void OnCollect()
		{
			THUtils.Singleton<PhysicsPlayer>.Instance.AddHealth(Amount);
		}

		protected override bool PreventPickup()
		{
			if (THUtils.Singleton<PhysicsPlayer>.Instance.Health < THUtils.Singleton<PhysicsPlayer>.Instance.MaxHealth || THUtils.Singleton<PhysicsPlayer>.Instance.IsDead)
				return false;

			return true;
		}
	}
}
