/*
 * Runs a combat step after the dialog. It spawns one enemy of prefab A at each A point and one of
 * prefab B at each B point, then waits until no active enemies remain. A health pickup is then
 * thrown out from where the last enemy died, and the health bar blinks. A follow-up dialog blocks
 * input until its GameObject is deactivated. After that, pickups are allowed, and the step ends
 * once the pickup manager reports no active pickups. While subscribed, the kill handler records
 * each kill's position so the pickup starts at the final one.
 */
using System.Collections;
using RALVONO.Pickup;
using static THResources;
using THUtils;
using UnityEngine;

public class EnemySpawnTutorialWaypoint : TutorialWaypoint
{
    [SerializeField] private EnemyBase _enemyPrefabA;
    [SerializeField] private EnemyBase _enemyPrefabB;

    [SerializeField] private Transform[] _enemySpawnPointsA;
    [SerializeField] private Transform[] _enemySpawnPointsB;

    [SerializeField] private Dialog _afterEnemiesDialog;
    /// <summary>
    /// Position of the most recent kill, written by InstanceOnEnemyKilled only while subscribed;
    /// stays Vector3.zero if no kill event fires.
    /// </summary>
    private Vector3 _lastEnemyPosition;

    protected override IEnumerator AfterDialog()
    {
        for (int i = 0; i < _enemySpawnPointsA.Length; i++)
        {
            Singleton<EnemySpawn>.Instance.SpawnEnemyManually(_enemySpawnPointsA[i].position, _enemyPrefabA);
        }
        for (int i = 0; i < _enemySpawnPointsB.Length; i++)
        {
            Singleton<EnemySpawn>.Instance.SpawnEnemyManually(_enemySpawnPointsB[i].position, _enemyPrefabB);
        }

        Singleton<EnemySpawn>.Instance.EnemyKilled += InstanceOnEnemyKilled;
        Singleton<PlayerDrone>.Instance.OverrideTargetPoint(Singleton<Player>.Instance.transform);

        yield return null;
        
        while (Singleton<EnemySpawn>.Instance.ActiveEnemies.Count > 0)
        {
            yield return null;
        }

        // Unsubscribing here stops later kills from overwriting the position used for the pickup.
        Singleton<EnemySpawn>.Instance.EnemyKilled -= InstanceOnEnemyKilled;
        Singleton<PhysicsPlayer>.Instance.TutorialSetHealth();

        var pickup = SpawnHealth(_lastEnemyPosition);
        Singleton<PlayerDrone>.Instance.OverrideTargetPoint(pickup.transform);
        Singleton<PlayerHealthDisplay>.Instance.SetBlink(true);
        Transform blinkEffect = SpawnHealthbarBlink();

        Singleton<PhysicsPlayer>.Instance.BlockInput = true;
        _afterEnemiesDialog.gameObject.SetActive(true);

        // The dialog's GameObject going inactive is the only thing that ends this wait and
        // releases input.
        while (_afterEnemiesDialog.gameObject.activeSelf)
        {
            yield return null;
        }

        Singleton<PhysicsPlayer>.Instance.BlockInput = false;
        
        Singleton<TutorialManager>.Instance.AllowPickups();
        
        // The step cannot finish while any pickup is still active, so the health pickup has to be
        // collected or otherwise removed.
        while (SingletonAutoInstance<PickupManager>.Instance.ActivePickupCount > 0)
        {
            yield return null;
        }
        
        Singleton<PlayerHealthDisplay>.Instance.SetBlink(false);
        blinkEffect.gameObject.SetActive(false);
    }

    private void InstanceOnEnemyKilled(EnemyBase enemyBase)
    {
        _lastEnemyPosition = enemyBase.transform.position;
    }

    private static Transform SpawnHealthbarBlink()
    {
        Transform blinkEffect = Effects.FXGlowBarHealth.Instantiate().transform;
        blinkEffect.parent = Singleton<PlayerHealthDisplay>.Instance.Background;
        blinkEffect.localRotation = Quaternion.identity;
        blinkEffect.localPosition = Vector3.zero;
        blinkEffect.localScale = Vector3.one;
        return blinkEffect;
    }

    private PickupBase SpawnHealth(Vector3 lastEnemyPosition)
    {
        PickupBase pickup = SingletonAutoInstance<PickupManager>.Instance.SpawnHealth(lastEnemyPosition, 10000);
        // Launch velocity is the player-to-kill direction scaled to 20 plus the origin-to-pickup
        // direction scaled to 30; e.g. a kill straight along +X from the player with the pickup at
        // (0,10,0) gives (20,30,0).
        Vector3 worldDirection = (lastEnemyPosition - Singleton<PhysicsPlayer>.Instance.transform.position).normalized * 20;
        worldDirection += pickup.transform.position.normalized * 30;
        pickup.GetComponent<Rigidbody>().velocity = worldDirection;
        return pickup;
    }
}
