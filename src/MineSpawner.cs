/*
 * Spreads a wave of mines over the planet one at a time, pausing for a random interval between
 * spawns. For each mine it scans the pathfinding node grid from a random start. A node is accepted
 * when it is free of blocking layers, far enough from the player, on the opposite side of the
 * planet from the last mine, clear of obstacles, and not close to earlier mines. Spawned mines are
 * tracked until they explode or StopActive beams them out.
 */
using System.Collections;
using System.Collections.Generic;
using AdvancedInspector;
using PathologicalGames;
using THUtils;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Appends to mine spawn routine
/// </summary>
public class MineSpawner : Singleton<MineSpawner> {
	[SerializeField] private GameObject _minePrefab;
	private bool _active;

	[RangeValue(0, 60)] [SerializeField] private RangeFloat _spawnTimeRange = new RangeFloat(0, 0);
	[SerializeField] private List<Mine> _activeMines = new List<Mine>();
	[SerializeField] private float _minDistanceFromPlayer = 20;

	public void StartWave(int minesToSpawn) {
		_active = true;
		StartCoroutine(DoMineSpawning(minesToSpawn));
	}

	private IEnumerator DoMineSpawning(int minesToSpawn) {
		// A random first reference point. Each later candidate must have a negative dot product
		// with the previous mine, so consecutive mines land on opposite hemispheres.
		Vector3 lastspawnPosition = Random.insideUnitSphere * PlanetMarker.Radius;
		List<Vector3> spawnedPositions = new List<Vector3>();
		int sphereCastCount = 0;
		int blockingLayers = LayerMask.GetMask(new[] {"CollisionObjects", "Craters"});
		for (var i = 0; i < minesToSpawn; i++) {
			Vector3 checkPosition = new Vector3();
			bool rejected = true;
			int retry = 0;
			int nodeGridLength = ScriptableSingleton<PathFindingManager>.Instance.NodeGrid.Length;
			// The scan starts at a random node and walks forward, wrapping around. With length 5
			// and index 4, it reads node 4 and then continues from 0.
			int index = Random.Range(0, nodeGridLength);
			while (true) {
				var gridNode = ScriptableSingleton<PathFindingManager>.Instance.NodeGrid[index++];
				if (index >= nodeGridLength) {
					index = 0;
				}
				// Any set bit from CollisionObjects or Craters in the node's mask rejects it at
				// once.
				if ((gridNode.CollisionMask & blockingLayers) == 0) {
					checkPosition = gridNode.Position;
					// Check if mine is too far from playerposition, to give the player some running space at the beginning
					if (Vector3.Distance(checkPosition, Player.Instance.transform.position) > _minDistanceFromPlayer 
						&&
						Vector3.Dot(lastspawnPosition, checkPosition) < 0) {
						sphereCastCount++;
						// no obstacles allowed for drops
						if (!Physics.CheckSphere(checkPosition, 8f, blockingLayers)) {
							// Check if position is at least x distant old positions to barbage spread drops
							rejected = false;
							for (var j = 0; j < spawnedPositions.Count; j++) {
								// A squared distance below 100 means within 10 units of an earlier
								// mine.
								if ((checkPosition - spawnedPositions[j]).sqrMagnitude < 100) {
									rejected = true;
									break;
								}
							}
						}
					}
				}
				if (!rejected) {
					break;
				}
				retry++;
				// Every examined node counts as a retry. After nodeGridLength nodes without an
				// acceptable one, the whole wave stops, not just this mine.
				if (retry >= nodeGridLength) {
					Debug.Log("No mine spawn places found! Aborting mine spawning");
					break;
				}
			}
			if (retry >= nodeGridLength) {
				break;
			}
			spawnedPositions.Add(checkPosition);
			lastspawnPosition = checkPosition;
			SpawnMine(checkPosition);
			// Waits a random time drawn from _spawnTimeRange, configured between 0 and 60 seconds.
			yield return new WaitForSeconds(_spawnTimeRange.RandomBetween());
		}
		Debug.Log("SphereCastCount (mines): " + sphereCastCount);
	}

	public Mine SpawnMine(Vector3 landingPosition) {
		Transform mineTransform = PoolManager.Objects.Spawn(_minePrefab);
		mineTransform.position = landingPosition;
		Mine mine = mineTransform.GetComponent<Mine>();
		mine.Exploded += MineExploded;
		// Points the mine's forward axis at the world origin.
		mineTransform.LookAt(Vector3.zero);
		_activeMines.Add(mine);
		return mine;
	}

	private void MineExploded(Mine mine) {
		_activeMines.Remove(mine);
	}

	public void StopActive() {
		if (!Active) {
			return;
		}
		// Ends the spawning coroutine before clearing the mines already placed.
		StopAllCoroutines();
		DespawnActiveMines();
		_active = false;
	}

	public bool Active {
		get { return _active; }
	}

	private void DespawnActiveMines() {
		for (int i = 0; i < _activeMines.Count; i++) {
			// BeamOut does not raise Exploded, so the list stays intact during the loop and is
			// cleared afterwards.
			_activeMines[i].BeamOut();
		}
		_activeMines.Clear();
	}
}
