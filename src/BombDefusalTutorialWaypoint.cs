using System.Collections;
using THUtils;
using UnityEngine;

/// <summary>
/// Drops a bomb that the player must defuse before BombTimeLeft runs out; the wave timers show
/// that time during the tutorial. When it runs out, the time starts again.
/// </summary>
public class BombDefusalTutorialWaypoint : TutorialWaypoint
{
    [SerializeField] private GameObject _bombPrefab;
    [SerializeField] private Transform _bombSpawnPoint;
    [SerializeField] private Transform _bombLandingPoint;
    [SerializeField] private float _bombTime = 60f;

    public static float BombTimeLeft;

    protected override IEnumerator AfterDialog()
    {
        Bomb bomb = Singleton<BombSpawner>.Instance.SpawnBomb(_bombPrefab, _bombSpawnPoint, _bombLandingPoint.position);
        Singleton<PlayerDrone>.Instance.OverrideTargetPoint(bomb.transform);
        BombTimeLeft = _bombTime;

        while (Singleton<BombSpawner>.Instance.ActiveBombs.Contains(bomb))
        {
            BombTimeLeft -= Time.deltaTime;
            if (BombTimeLeft <= 0)
            {
                BombTimeLeft = _bombTime;
            }
            yield return null;
        }

        Singleton<PlayerDrone>.Instance.OverrideTargetPoint(Singleton<Player>.Instance.transform);
    }
}
