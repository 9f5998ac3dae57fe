/*
 * Drives one laser beam segment. Each physics step it casts a ray forward up to a set length,
 * shortens the beam so it ends at whatever the ray hits, and moves an impact effect to the hit
 * point. Any damageable target that is hit goes to the parent BombLaser for damage. On enable the
 * beam grows from almost nothing to full length through a DOTween sequence, and while that
 * sequence plays a clear ray leaves the scale alone. Start creates the particle systems that
 * FixedUpdate uses, so it must run first.
 */
using DG.Tweening;
using UnityEngine;

public class DamageLaserMarker : ObjectCollectionBase<DamageLaserMarker>
{
    [SerializeField] private float _length = 22f;

    private const int LayerMask = 813761280;

    private Sequence _tween;
    private ParticleSystem _robotHitParticle;
    private ParticleSystem _collisionParticleInstance;

    BombLaser _bombLaserParent;

    private void Start()
    {
        // Lasers under an EnemyWalkingBomb get the swoosh obstacle effect. All others get the
        // plain one.
        if (GetComponentInParent<EnemyWalkingBomb>() != null)
        {
            _collisionParticleInstance =
                THResources.Effects.FXLaserSwooshHitsObstacle.Instantiate().GetComponent<ParticleSystem>();
        }
        else
        {
            _collisionParticleInstance =
                THResources.Effects.FXLaserHitsObstacle.Instantiate().GetComponent<ParticleSystem>();
        }

        _collisionParticleInstance.transform.parent = transform;
        _collisionParticleInstance.transform.localScale = Vector3.one;

        // FixedUpdate calls DoDamage on this BombLaser on every physics step that the ray touches
        // a damageable.
        _bombLaserParent = GetComponentInParent<BombLaser>();

        _robotHitParticle = Instantiate(THResources.Effects.FXShieldImpactHexagon.Load(), transform)
            .GetComponent<ParticleSystem>();
        _robotHitParticle.transform.localScale = Vector3.one;
    }

    private void FixedUpdate()
    {
        var ray = new Ray(transform.position, transform.forward);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, _length, LayerMask))
        {
            // A hit ends the grow-in tween so that it cannot overwrite the hit-distance scale set
            // below.
            if (_tween != null && _tween.IsPlaying())
            {
                _tween.Kill();
            }

            // The Z scale set further down is the hit distance divided by _length. For example, a
            // hit 11 units away with the default 22 gives 0.5.
            _collisionParticleInstance.transform.position = hit.point;
            _collisionParticleInstance.transform.LookAt(transform, transform.position * 2f);
            if (!_collisionParticleInstance.isPlaying)
            {
                _collisionParticleInstance.Play();
            }

            //make laser collide with close obstacle
            transform.localScale = new Vector3(1, 1, Vector3.Distance(transform.position, hit.point) / _length);

            var damagable = hit.transform.GetComponentInParent<IDamagable>();
            if (damagable != null)
            {
                _bombLaserParent.DoDamage(damagable);

                var enemyBase = damagable as EnemyBase;
                if (enemyBase != null && enemyBase.IsRobot)
                {
                    if (!_robotHitParticle.isPlaying)
                    {
                        _robotHitParticle.Play();
                    }

                    // The robot effect sits along the robot's direction from the planet centre, at
                    // planet radius plus 5, and is then turned to face the hit point.
                    _robotHitParticle.transform.position = enemyBase.transform.position.normalized * (PlanetMarker.Radius + 5f);
                    _robotHitParticle.transform.LookAt(hit.point);
                }
            }
        }
        else
        {
            if (_robotHitParticle.isPlaying)
            {
                _robotHitParticle.Stop();
            }
            // While the grow-in still runs, the step ends here, leaving the tween in control of
            // the scale and leaving the obstacle effect untouched.
            if (_tween != null && _tween.IsPlaying())
            {
                return;
            }

            //make laser fully end on distance
            transform.localScale = Vector3.one;
            if (_collisionParticleInstance.isPlaying)
            {
                _collisionParticleInstance.Stop();
                _collisionParticleInstance.Clear();
            }
        }
    }

    private void OnEnable()
    {
        //laser line starts
        transform.localScale = new Vector3(1, 1, .01f);
        // The sequence waits 0.1 s and then tweens the local Z scale from 0.01 up to 1 over 2 s.
        _tween = DOTween.Sequence();
        _tween.AppendInterval(.1f);
        _tween.Append(transform.DOScaleZ(1, 2));
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawRay(transform.position, transform.forward * _length);
    }
}
