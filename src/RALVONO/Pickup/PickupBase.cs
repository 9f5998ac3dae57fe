/*
 * Base behaviour for pooled pickups. Each time one is enabled, it waits NotPickupTime before it
 * can be collected and checks once per second whether the player is 95 units or more away,
 * despawning it if so. DoCollect runs the subclass's OnCollect, shrinks the pickup into the player
 * and then despawns it, reporting to PickupManager.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace RALVONO.Pickup
{
	[RequireComponent(typeof (Rigidbody))]
	[RequireComponent(typeof (Collider))]
	public abstract class PickupBase : MonoBehaviour
	{
		protected Collider _collider;
		protected Rigidbody _rigidbody;
		[SerializeField]
		private AudioClip _onCollectSound;
		protected abstract bool PreventPickup();
		protected abstract void OnCollect();
		
		private bool _allowCollection;
		private bool _collected;
		
		protected virtual void Awake()
		{
			_rigidbody = GetComponent<Rigidbody>();
			_collider = GetComponent<Collider>();
			gameObject.layer = LayerMask.NameToLayer("Pickup");
		}
		
		public void OnEnable()
		{
			// Pooled pickups are re-enabled on reuse, so the collected and allow flags are cleared here for
			// each new life.
			_collected = false;
			_allowCollection = false;
			StartCoroutine(CheckDistance());
			StartCoroutine(EnableCollectionAfterDelay());
		}

		public void SetVelocity(Vector3 normalizedVelocity)
		{
			// The direction is normalized and flattened onto the plane perpendicular to the
			// position vector, then scaled by PickupSpawnForce, and an outward push of
			// PickupSpawnForceUp is added. A zero direction, which is the spawn methods' default,
			// gives only the outward push.
			_rigidbody.velocity = Vector3.ProjectOnPlane(normalizedVelocity.normalized, transform.position) * PickupSetup.Instance.PickupSpawnForce + transform.position.normalized * PickupSetup.Instance.PickupSpawnForceUp;
		}

		public void DoCollect()
		{
			if (!_allowCollection || _collected || PreventPickup())
				return;
			
			// This is set before OnCollect so that later OnTriggerStay calls hit the guard and
			// cannot collect the same pickup twice.
			_collected = true;
			
			OnCollect();
			_collider.enabled = false;
			transform.DOMove(Player.Instance.transform.position, 0.3f);
			transform.DOScale(Vector3.zero, 0.3f).OnComplete(() => Despawn(false));
			THUtils.Singleton<AudioManager>.Instance.PlayEffect(_onCollectSound, transform.position);
		}
		
		private IEnumerator EnableCollectionAfterDelay()
		{
			yield return new WaitForSeconds(PickupSetup.Instance.NotPickupTime);
			_allowCollection = true;
		}

		private IEnumerator CheckDistance()
		{
			float distance;
			do
			{
				yield return new WaitForSeconds(1f);
				distance = Vector3.Distance(THUtils.Singleton<PhysicsPlayer>.Instance.transform.position, transform.position);
			} while (distance < 95f);
			
			Despawn(true);
		}
		
		private void Despawn(bool forceRespawn)
		{
			PathologicalGames.PoolManager.Pickups.Despawn(transform);
			// Scale and collider are restored here because the collect tween shrank the pickup to
			// zero and disabled its collider, and the pooled object will be reused.
			transform.localScale = Vector3.one;
			_collider.enabled = true;
			
			THUtils.SingletonAutoInstance<PickupManager>.Instance.OnPickupDespawned(this, forceRespawn);
		}
	}
}
