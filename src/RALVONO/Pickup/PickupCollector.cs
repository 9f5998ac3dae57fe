/*
 * Asks any pickup overlapping this trigger to collect itself on each physics step, unless the
 * tutorial blocks collection or the player is dead.
 */
using UnityEngine;

namespace RALVONO.Pickup
{
	[RequireComponent(typeof (SphereCollider))]
	public class PickupCollector : MonoBehaviour
	{
		private void OnTriggerStay(Collider other)
		{
			if (!TutorialManager.PlayerCanCollectPickup || THUtils.Singleton<PhysicsPlayer>.Instance.IsDead)
				return;

			PickupBase pickup = other.GetComponentInParent<PickupBase>();
			if (pickup != null)
				pickup.DoCollect();
		}
	}
}
