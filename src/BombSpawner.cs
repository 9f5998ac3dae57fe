/*
 * Runs bomb waves. StartWave resets the counters and starts a coroutine that, for each bomb, picks
 * a free landing node on the pathfinding grid, spawns a pooled bomb at a launch point and waits a
 * random interval. Each spawn also places a pooled marker at the landing point, which is removed
 * when that bomb reports landing. Defusals come back through BombDefused, and AllBombsDefused
 * fires once launching has finished and every launched bomb is defused. UpdateSpawnProbabilities
 * fills the weighted prefab list that spawning draws from, so it has to run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using THUtils;
using UnityEngine;
using AdvancedInspector;
using ProceduralToolkit;
using PathologicalGames;

public class BombSpawner : Singleton<BombSpawner>
{
    [SerializeField]
    private BombHolder[] _bombPrefabs;

    [SerializeField]
    private GameObject _debugBomb;
    [SerializeField]
    private GameObject _noBombSpawnPrefab;

    [SerializeField]
    [RangeValue(0, 60)]
    private RangeFloat _spawnTimeRange = new RangeFloat(5f, 15f);
    [SerializeField]
    private bool _debugSpawnBombsClose = false;

    public event Action AllBombsDefused;
    public event Action LastBombLaunched;

    [SerializeField]
    private List<Bomb> _activeBombs = new List<Bomb>();
    private List<ProbabilityItem<GameObject>> _bombProbabilities = new List<ProbabilityItem<GameObject>>();
    /// <summary>
    /// Holds the marker spawned at each bomb's landing point, keyed by bomb until that bomb lands.
    /// </summary>
    private Dictionary<Bomb, Transform> _noBombSpawns = new Dictionary<Bomb, Transform>();

    private bool _active;
    /// <summary>
    /// Stays true from StartWave until the wave's last bomb is launched; while it is set, defusing
    /// every current bomb does not end the wave.
    /// </summary>
    private bool _spawning;

    public bool Active
    {
        get
        {
            return _active;
        }
    }

    public List<Bomb> ActiveBombs
    {
        get
        {
            return _activeBombs;
        }
    }

    public int ActiveBombsRemaining
    {
        get
        {
            return ActiveBombs.Count;
        }
    }

    private int _totalBombs = 0;

    public bool AllBombsLanded
    {
        get
        {
            // Right after StartWave both counts are zero, so this reads true until the first bomb
            // is spawned.
            return _landedBombsCount == TotalBombs;
        }
    }

    public Transform BombMarkerParent
    {
        get
        {
            return _bombMarkerParent;
        }
    }

    private int _defusedBombs = 0;

    public int DefusedBombs
    {
        get
        {
            return _defusedBombs;
        }
    }

    public int TotalBombs
    {
        get
        {
            return _totalBombs;
        }
    }

    Vector3 lastBombSpawnPosition;
    int _landedBombsCount = 0;

    Transform _bombMarkerParent;

    private void Start()
    {
        _bombMarkerParent = new GameObject("MarkerImages").transform;
        _bombMarkerParent.SetParent(BombMarkerCanvas.Instance.transform);
        _bombMarkerParent.localScale = 0.1f.ToVector3();
        _bombMarkerParent.localPosition = Vector3.zero;
        _bombMarkerParent.localRotation = Quaternion.identity;
    }

    public void StartWave(int bombsToSpawn, Transform[] overrideSpawnPos = null)
    {
        _landedBombsCount = 0;
        ActiveBombs.Clear();
        _totalBombs = 0;
        _defusedBombs = 0;
        _active = true;
        _spawning = true;

        StartCoroutine(DoBombSpawning(bombsToSpawn, overrideSpawnPos));
    }

    public Bomb SpawnBomb(GameObject bombPrefab, Transform spawnPosition, Vector3 landingPosition)
    {
        Transform go = PoolManager.Bombs.Spawn(bombPrefab);
        go.position = spawnPosition.position;

        Bomb bomb = go.GetComponent<Bomb>();
        bomb.StartLandAnim(spawnPosition, landingPosition);
        bomb.BombLanded += SpawnedBombOnBombLanded;

        // The marker faces the world origin from the landing point and goes back to the pool in
        // SpawnedBombOnBombLanded.
        Transform noBomb = PoolManager.Objects.Spawn(_noBombSpawnPrefab);
        noBomb.position = landingPosition;
        noBomb.LookAt(Vector3.zero);
        // Dictionary.Add throws if this bomb already has an entry, so each marker entry must be
        // removed on landing before the pool hands the bomb out again.
        _noBombSpawns.Add(bomb, noBomb);

        // Launch effects play only while the commander ship exists and is active; the particle
        // effect is parented to the ship so it moves with it.
        if (CommanderShip.Instance != null && CommanderShip.Instance.gameObject.activeSelf)
        {
            ParticleSystem ps = ParticleManager.Instance.PlayEffect(THResources.Effects.FXBombSpawnOnSpaceShip.Load().GetComponent<ParticleSystem>(), spawnPosition.position, spawnPosition.forward, default(Vector3));
            if (ps != null)
            {
                ps.transform.SetParent(CommanderShip.Instance.transform);
            }
            AudioManager.Instance.PlayEffect(CommanderShip.Instance.BombShootSound, spawnPosition.position);
        }

        ActiveBombs.Add(bomb);
        _totalBombs++;

        return bomb;
    }

    public void StopActive()
    {
        if (!Active)
            return;
        _active = false;
    }

    public void UpdateSpawnProbabilities(int wave)
    {
        _bombProbabilities.Clear();

        for (int i = 0; i < _bombPrefabs.Length; i++)
        {
            // Reads a setting named after the holder, so a holder named Big reads BigProbability.
            // int.Parse throws unless the setting is an integer string.
            string probabilitiesString = WaveManager.Instance.CurrentWaveSettings.GetStringData(_bombPrefabs[i].Name + "Probability");
            int value = int.Parse(probabilitiesString);
            _bombProbabilities.Add(new ProbabilityItem<GameObject>(value, _bombPrefabs[i].Prefab));
        }
    }

    public void BombDefused(Bomb bomb)
    {
        // The count goes up even when the bomb was not in the list, so reporting one bomb twice
        // counts it twice.
        ActiveBombs.Remove(bomb);
        _defusedBombs++;
        // All are defused only once the wave's last bomb has been launched.
        if (!_spawning && DefusedBombs == TotalBombs)
        {
            StopActive();
            OnAllBombsDefused();
        }
        else
        {
            BombsLeftPopup.Instance.Show();
        }
    }

    public void ExplodeActiveBombs()
    {
        // The i--, i++ pair leaves i at zero, so each pass takes the current first bomb and
        // removes it until the list is empty.
        for (int i = 0; i < ActiveBombs.Count; i--, i++)
        {
            Bomb bomb = ActiveBombs[i];
            bomb.SetDestroy(true);
            ActiveBombs.Remove(bomb);
        }
    }

    public void StartBlink()
    {
        for (int i = 0; i < ActiveBombs.Count; i++)
        {
            Bomb bomb = ActiveBombs[i];
            bomb.StartBlink();
        }
    }

    public bool PlayerNearBomb(float distance)
    {
        Vector3 pos = PhysicsPlayer.Instance.transform.position;
        for (int i = 0; i < ActiveBombs.Count; i++)
        {
            // The comparison is strict; the method returns on the first bomb in range and returns
            // false for an empty list.
            if (Vector3.Distance(pos, ActiveBombs[i].transform.position) < distance)
                return true;
        }
        return false;
    }

    protected virtual void OnAllBombsDefused()
    {
        var handler = AllBombsDefused;
        if (handler != null) handler();
    }

    private IEnumerator DoBombSpawning(int bombsToSpawn, Transform[] overrideSpawnPos)
    {
        // This stays null until the first bomb is placed, so the first bomb skips the spread
        // checks.
        Vector3? lastBombPosition = null;

        List<Transform> spawnPos;
        if (overrideSpawnPos == null)
        {
            spawnPos = CommanderShip.Instance.GetSpawnPos(bombsToSpawn);
        }
        else
        {
            // Override points are copied and padded with random picks from themselves until there
            // is one per bomb, so points may repeat.
            spawnPos = new List<Transform>(overrideSpawnPos);
            while (spawnPos.Count < bombsToSpawn)
            {
                spawnPos.Add(overrideSpawnPos.GetRandom());
            }
        }

        _noBombSpawns.Clear();

        int sphereCastCount = 0;

        // The same layer mask serves the node's recorded collisions and the sphere test around a
        // candidate.
        const int blockingLayers = 35328;

        // Once set, this stays set for the rest of the wave: later bombs skip the hemisphere,
        // crater and closeness checks and need only a free node with a clear sphere.
        bool forcePlace = false;
        bool cantPlaceAnymore = false;

        for (int i = 0; i < bombsToSpawn; i++)
        {
            Vector3 checkPosition = default(Vector3);
            bool check = true;
            int retry = 0;

            int nodeGridLength = PathFindingManager.Instance.NodeGrid.Length;
            // The scan starts at a random node, walks forward and wraps to the first node, so one
            // full pass visits each node once.
            int index = UnityEngine.Random.Range(0, nodeGridLength);

            while (check)
            {
                GridNode node = PathFindingManager.Instance.NodeGrid[index++];
                if (index >= nodeGridLength)
                    index = 0;

                if ((node.CollisionMask & blockingLayers) == 0)
                {
                    checkPosition = node.Position;
                    // A negative dot product puts the candidate more than 90 degrees from the
                    // previous bomb, as seen from the world origin.
                    if (forcePlace || !lastBombPosition.HasValue || Vector3.Dot(lastBombPosition.Value, checkPosition) < 0)
                    {
                        if (forcePlace || CraterManager.Instance.IsPositionOkForCrater(checkPosition))
                        {
                            // With _debugSpawnBombsClose set, a candidate must also lie within two
                            // crater radii of the previous bomb.
                            if (forcePlace || !_debugSpawnBombsClose || !lastBombPosition.HasValue || Vector3.Distance(lastBombPosition.Value, checkPosition) < CraterManager.Instance.CraterRadius * 2)
                            {
                                sphereCastCount++;
                                if (!Physics.CheckSphere(checkPosition, 8, blockingLayers))
                                {
                                    check = false;
                                    // Found: the retry count below must not turn this into a failure.
                                    break;
                                }
                            }
                        }
                    }
                }
                retry++;
                // After a full pass without success, the checks are relaxed once and the pass
                // restarts; a second failed pass stops all further spawning.
                if (retry >= nodeGridLength)
                {
                    if (!forcePlace)
                    {
                        forcePlace = true;
                        retry = 0;
                    }
                    else
                    {
                        Debug.Log("No bomb spawn places found! Aborting bomb spawning");
                        break;
                    }
                }
            }

            if (retry >= nodeGridLength || cantPlaceAnymore)
                break;

            lastBombPosition = checkPosition;

            var bombToSpawn = _bombProbabilities.ChooseRandom();
            SpawnBomb(bombToSpawn, spawnPos[i], checkPosition);
            // This flag clears as soon as the last bomb spawns, before the final wait, so defusing
            // every bomb during that wait already ends the wave. For three bombs, i = 0 and 1
            // leave it true and i = 2 sets it false.
            _spawning = i < bombsToSpawn - 1;
            // The wait also follows the last bomb, so LastBombLaunched fires one interval after
            // the final spawn.
            yield return new WaitForSeconds(_spawnTimeRange.RandomBetween());
        }
        _spawning = false;
        OnLastBombLaunched();
        // An aborted spawning may leave every launched bomb defused already.
        if (_active && TotalBombs > 0 && DefusedBombs == TotalBombs)
        {
            // The _active guard keeps this from firing again after BombDefused has already ended
            // the wave, because that call cleared _active.
            StopActive();
            OnAllBombsDefused();
        }
        Debug.Log("SphereCastCount: " + sphereCastCount);
    }

    void SpawnedBombOnBombLanded(Bomb bomb)
    {
        bomb.BombLanded -= SpawnedBombOnBombLanded;
        _landedBombsCount++;
        // The bomb must still have its marker entry here, because the indexer throws
        // KeyNotFoundException otherwise.
        PoolManager.Objects.Despawn(_noBombSpawns[bomb]);
        _noBombSpawns.Remove(bomb); // the pool may hand this bomb out again in the same wave
    }

    protected virtual void OnLastBombLaunched()
    {
        var handler = LastBombLaunched;
        if (handler != null)
            handler();
    }

    [Serializable]
    private class BombHolder
    {
        public string Name;
        public GameObject Prefab;
        public override string ToString()
        {
            return string.Format("{0}; {1}", Name, Prefab);
        }
    }

}
