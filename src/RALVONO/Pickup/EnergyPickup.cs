/*
 * A pickup that is never refused and adds no effect beyond the base collect behaviour.
 */
using UnityEngine;

namespace RALVONO.Pickup
{
	public class EnergyPickup : PickupBase
	{
		public int Amount { get; set; }

		protected override void OnCollect()
		{
		}

		protected override bool PreventPickup()
		{
			return false;
		}
	}
}
