/*
 * Damages and pushes back colliders that enter this trigger, with one cooldown shared by every
 * collider. Damage goes to an IDamagable on the entering collider itself. The push is an impulse
 * on its attached rigidbody, pointing away from this object.
 */
using THUtils;
using UnityEngine;

public class DamageStatic : MonoBehaviour
{
    [SerializeField] private int _damage = 1;
    [SerializeField] private float _pushBackForce = 100f;

    private float _lastHit;

    public void OnTriggerEnter(Collider other)
    {
        // An entry within 0.2 s of the last accepted one is ignored, even when it comes from a
        // different collider.
        if (Time.time - _lastHit <= 0.2f)
            return;
        _lastHit = Time.time;

        if (_damage > 0)
        {
            IDamagable damagable = other.GetComponent<IDamagable>();
            if (damagable != null)
            {
                damagable.Damage(_damage, transform.position, DamageType.None);
            }
        }

        if (_pushBackForce > 0f && other.attachedRigidbody != null)
        {
            Vector3 pushDirection = (other.transform.position - transform.position).normalized;
            other.attachedRigidbody.AddForce(pushDirection * _pushBackForce, ForceMode.Impulse);
        }
    }
}
