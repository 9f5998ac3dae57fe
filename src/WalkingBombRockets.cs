/*
 * Awake spawns an enemy rocket launcher under the bomb and reads the angle range and rocket count.
 * Attack is ignored while already active. It marks the attack active for _attackDuration and
 * starts a coroutine that fires at each computed point 0.1 seconds apart. The targets are the
 * player, if within the angle range, plus random points on a sphere of radius PlanetMarker.Radius
 * around the origin. These points are spread apart and then shuffled. One reused marker transform
 * is moved to each target before firing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProceduralToolkit;
using MiveRix;
using UnityEngine;

public class WalkingBombRockets : WalkingBombAttackBase
{
    [SerializeField]
    private float _attackDuration = 6;

    private AdvancedInspector.RangeFloat _rocketsDistance;
    private int _rocketsAmount;

    private RALVONO.Weapons.WeaponBase _weaponInstance;
    private Transform _marker;
    private bool _active;
    private Coroutine _shootCoroutine;

    private void Awake()
    {
        _weaponInstance = RALVONO.Weapons.WeaponSettings.Instance.SpawnWeaponInstance(Google2u.GSWeapons.rowIds.EnemyRocketLauncher, false, transform);
        _weaponInstance.transform.SetParent(transform);
        _weaponInstance.transform.localPosition = Vector3.zero;
        _weaponInstance.transform.localScale = Vector3.one;

        _marker = new GameObject("Marker").transform;
        _marker.SetParent(transform);

        var data = Google2u.GSBossBomb.Instance.GetRow(Google2u.GSBossBomb.rowIds.Values);

        _rocketsDistance = new AdvancedInspector.RangeFloat(data.RocketsDistance[0], data.RocketsDistance[1]);
        _rocketsAmount = data.RocketsAmount;
    }

    public override void Attack()
    {
        if(_active)
        {
            return;
        }
        _active = true;
        // _active is cleared by this timer, not by the coroutine finishing, so Active stays true
        // for the full duration.
        MiveRix.MonoBehaviourExtensions.DelayExec(this, _attackDuration, () => { _active = false; });
        _shootCoroutine = StartCoroutine(Shoot());
    }

    private IEnumerator Shoot()
    {
        List<Vector3> positions = CalculateNewPositions();
        foreach (Vector3 position in positions)
        {
            ShootAt(position);
            yield return new WaitForSeconds(0.1f);
        }        
    }

    public override bool Active
    {
        get
        {
            return _active;
        }
    }

    private List<Vector3> CalculateNewPositions()
    {
        List<Vector3> positions = new List<Vector3>();
        List<Vector3> result = new List<Vector3>();


        int foundPlayer = 0;
        // This is the angle between the two position vectors as seen from the world origin, not a
        // distance.
        if (Vector3.Angle(MiveRix.Singleton<PhysicsPlayer>.Instance.transform.position, transform.position).IsBetween(_rocketsDistance))
        {
            result.Add(MiveRix.Singleton<PhysicsPlayer>.Instance.transform.position);
            foundPlayer = 1;
        }

        int retry = 0;
        // For example, with 8 rockets and the player in range, 7 random points are made.
        for (int i = 0; i < _rocketsAmount - foundPlayer; i++)
        {
            Vector3 spawnposition = transform.up;
            // The bomb's up vector is tilted by a random angle within the range about its right
            // axis, then spun by a random 0–360 degrees about up, then scaled to the planet
            // radius.
            spawnposition = Quaternion.AngleAxis(_rocketsDistance.RandomBetween(), transform.right) * spawnposition;
            spawnposition = Quaternion.AngleAxis(Random.Range(0f, 360), transform.up) * spawnposition;
            spawnposition = spawnposition.normalized * PlanetMarker.Radius;

            float min = 100;
            // A point closer than 10 units (squared distance below 100) to an earlier random point
            // is rejected and redrawn, up to 50 times in a row. After that, it is accepted with a
            // warning. The player's point is not part of this check.
            if (positions.Any(p => (p - spawnposition).sqrMagnitude < min) && retry < 50)
            {
                i--;
                retry++; 
                continue;
            }
            else if(retry >= 50)
            {
                Debug.LogWarning("retry reached");
            }
            retry = 0;

            positions.Add(spawnposition);

            Debug.DrawLine(transform.position, spawnposition, Color.blue, 5f);
            
            result.Add(spawnposition);
        }
        // Shuffling means the player is not always the first target.
        result.Shuffle();
        return result;
    }

    private void ShootAt(Vector3 position)
    {
        // The target is projected onto the plane perpendicular to the spawn point's direction from
        // the origin. That gives the shot a forward direction tangent to the surface, with that
        // direction as up.
        Vector3 target = Vector3.ProjectOnPlane(position, _weaponInstance.ProjectileSpawnPoint.position.normalized);
        Quaternion spawnRotation = Quaternion.LookRotation(target, _weaponInstance.ProjectileSpawnPoint.position.normalized);
        _marker.position = position;
        _weaponInstance.TryShoot(spawnRotation, _marker, transform);
        // The weapon's wait time is reset after each shot, so the next shot can go ahead 0.1
        // seconds later.
        _weaponInstance.ForceResetTimeToWait();

    }

    public override void AbortAttack()
    {
        // Only the volley stops here. _active stays true until the delayed callback clears it, so
        // a new Attack is still ignored until then.
        if (_active && _shootCoroutine != null)
        {
            StopCoroutine(_shootCoroutine);
        }
    }
}
