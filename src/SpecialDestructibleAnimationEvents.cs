using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The animation of one special destructible event, found by the event's index. On its first enable
/// it registers and hides itself (as CommanderShip does); WaveManager shows it when the event starts.
/// Its methods are called by animation events and pass them on to WaveManager.
/// </summary>
public class SpecialDestructibleAnimationEvents : MonoBehaviour
{
    [SerializeField] private int _index;
    [SerializeField] private Transform[] _bombSpawnPositions;

    private static readonly Dictionary<int, GameObject> _mapping = new Dictionary<int, GameObject>();
    public static Dictionary<int, GameObject> Mapping
    {
        get { return _mapping; }
    }

    private void OnEnable()
    {
        // An entry whose object is gone (an earlier scene) is replaced.
        GameObject registered;
        if (!_mapping.TryGetValue(_index, out registered) || registered == null)
        {
            _mapping[_index] = gameObject;
            gameObject.SetActive(false);
        }
    }

    public void SpecialWaveExplosionTrigger()
    {
        WaveManager.Instance.SpecialWaveExplosionTrigger();
    }

    public void SpecialWaveFinished(float newCommanderShipStartPathPos)
    {
        WaveManager.Instance.SpecialWaveFinished(newCommanderShipStartPathPos);
    }

    public void SpecialBombSpawn()
    {
        WaveManager.Instance.SpecialBombSpawn(_bombSpawnPositions);
    }

    public void SpecialWormAppear()
    {
        WaveManager.Instance.SpecialWormAppear();
    }
}
