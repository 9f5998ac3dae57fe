/*
 * Runs A* pathfinding on a background thread over a baked grid of planet-surface nodes.
 * ScheduleRequest enqueues tasks and starts the thread through InitializeAndClear when none is
 * alive. The thread runs one task at a time and queues it as done, and Update, hooked to a
 * per-frame event, delivers one finished task per frame on the main thread. The moving-blocker
 * list is replaced wholesale on every change, so the thread never reads a list while it is being
 * edited. Paths add movement penalties to their nodes, and bake and destroy tasks maintain each
 * node's collision mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Collections;
using AdvancedInspector;
using AStar;
using THUtils;
using THUtils.Scripts;
using UnityEngine;

public class MovingBlocker
{
	public readonly float Radius;
	public readonly Transform Transform;

	public MovingBlocker(Transform transform, float radius)
	{
		Transform = transform;
		Radius = radius;
	}

	/// <summary>
	/// UpdatePosition caches this on the main thread, so the worker reads a plain Vector3 instead
	/// of touching the Transform.
	/// </summary>
	public Vector3 Position { get; private set; }

	public void UpdatePosition()
	{
		Position = Transform.position;
	}
}

public class PathFindingManager : ScriptableSingleton<PathFindingManager>
{
	/// <summary>
	/// Tasks flow to the worker through _tasks and come back to the main thread through
	/// _doneRequests.
	/// </summary>
	private static ConcurrentQueue<IPathfindingTask> _tasks;
	private static ConcurrentQueue<IPathfindingTask> _doneRequests;
	
	private static bool _stopThread;
	/// <summary>
	/// These record each agent's last path and weight, so CleanOldBlockerWeight subtracts exactly
	/// what MarkNewBlockerWeight added.
	/// </summary>
	private static Dictionary<MonoBehaviour, List<GridNode>> _blockedPaths;
	private static Dictionary<MonoBehaviour, float> _blockedPathWeight;
	public static Dictionary<GridNode, Dictionary<int,List<Collider>>> CollidersPerLayer;
	/// <summary>
	/// This list is copy-on-write: writers build a new list and swap the reference, and readers
	/// take a local copy of the reference.
	/// </summary>
	private static volatile List<MovingBlocker> _movingBlockers = new List<MovingBlocker>();
	public static NavPathRequest CurrentPathfindingRequest;

	private static int _threadCounter;

	#region Threading
	private static void DoPathfindingJobs(GridNode[] nodeGrid)
	{
		Interlocked.Increment(ref _threadCounter);
		// A count above 1 means more than one worker is running. Logging is posted to run on the
		// next main-thread update.
		if (_threadCounter > 1 && OnNextUpdateRuntime.Instance != null)
		{
			OnNextUpdateRuntime.Instance.Do(delegate { Debug.LogError("Multiple Pathfinding Threads running!"); });
		}
		var aStarHandler = new AStar<GridNode>();
		// Every node's CollisionMask is zeroed when the thread starts.
		for (var i = 0; i < nodeGrid.Length; i++)
		{
			nodeGrid[i].CollisionMask = 0;
		}

		while (!_stopThread)
		{
			try
			{
				IPathfindingTask request;
				if (_tasks.TryDequeue(out request))
				{
					if (request != null)
					{
						request.DoTask(aStarHandler, nodeGrid);
						_doneRequests.Enqueue(request);
					}
				}

				// Sleeps 2 ms on every pass, whether or not a task was dequeued.
				Thread.Sleep(2);
			}
			catch (Exception e)
			{
				// The loop keeps running after an exception. The failed task is never queued as
				// done, so its callback never fires.
				if (OnNextUpdateRuntime.Instance != null)
				{
					OnNextUpdateRuntime.Instance.Do(
						delegate { Debug.LogError("Exception in pathfinding thread!\r\n" + e); });
				}
			}
		}
		Interlocked.Decrement(ref _threadCounter);
	}
	#endregion


	public static void MarkNewBlockerWeight(NavPathRequest requestToHandle, List<GridNode> path)
	{
		for (var i = 0; i < path.Count; i++)
		{
			// Each node on the path gains the requester's weight. Two agents with weight 5 sharing
			// a node raise its penalty to 10.
			path[i].MovementPenaltyFactor += requestToHandle.PathBlockingWeight;
		}

		_blockedPaths[requestToHandle.MonoBehaviour] = path;
		_blockedPathWeight[requestToHandle.MonoBehaviour] = requestToHandle.PathBlockingWeight;
	}

	public static void CleanOldBlockerWeight(NavPathRequest requestToHandle)
	{
		// Entries stay in both dictionaries after cleaning; the next MarkNewBlockerWeight
		// overwrites them.
		if (_blockedPaths.ContainsKey(requestToHandle.MonoBehaviour))
		{
			foreach (var affectedNode in _blockedPaths[requestToHandle.MonoBehaviour])
			{
				affectedNode.MovementPenaltyFactor -= _blockedPathWeight[requestToHandle.MonoBehaviour];
			}
		}
	}

	public static GridNode GetGridNode(Vector3 position, GridNode[] nodeGrid, int mask)
	{
		GridNode result = null;
		var nearestDistance = float.MaxValue;
		// Scans the whole grid, skipping closed nodes, and returns null if the grid is empty or
		// every node is closed.
		for (var i = 0; i < nodeGrid.Length; i++)
		{
			if (nodeGrid[i].IsClosedList(mask))
				continue;
			var currentDistance = Vector3.Distance(nodeGrid[i].Position, position);
			if (currentDistance < nearestDistance)
			{
				result = nodeGrid[i];
				nearestDistance = currentDistance;
			}
		}

		return result;
	}

	public static bool IsPositionInMovingBlocker(Vector3 position)
	{
		if (_movingBlockers == null)
		{
			return false;
		}

		Transform ignoreTransform = null;
		if (CurrentPathfindingRequest != null)
		{
			ignoreTransform = CurrentPathfindingRequest.Transform;
		}

		// The local copy keeps iteration on one list even if a writer swaps in a new one mid-loop.
		var movingBlockers = _movingBlockers;
		for (var i = 0; i < movingBlockers.Count; i++)
		{
			var movingBlocker = movingBlockers[i];
			if (movingBlocker != null && movingBlocker.Transform != ignoreTransform &&
			    Vector3.Distance(position, movingBlocker.Position) < movingBlocker.Radius)
			{
				return true;
			}
		}

		return false;
	}

	#region Controlling
	[SerializeField] private float PlanetRadius = 82f;
	[SerializeField] private Mesh _mesh;
	[SerializeField] private GridNode[] _nodeGrid;
	public GridNode[] NodeGrid
	{
		get { return _nodeGrid; }
	}

	private Thread _thread;
	private bool _initialized;

	private void Update()
	{
		var movingBlockers = _movingBlockers;
		for (var i = 0; i < movingBlockers.Count; i++)
		{
			movingBlockers[i].UpdatePosition();
		}

		IPathfindingTask doneRequest;
		// Delivers at most one finished task per frame.
		if (_doneRequests.TryDequeue(out doneRequest))
		{
			doneRequest.DoOnFinishedEvent();
		}
	}

	public void ScheduleRequest(IPathfindingTask request)
	{
		if (_thread == null || !_thread.IsAlive)
		{
			// This replaces every queue and penalty record, so anything left in an old queue is
			// dropped.
			InitializeAndClear();
		}
		_tasks.Enqueue(request);
	}

	public void RegisterMovingBlocker(Transform transform, float radius)
	{
		// Changes go to a copy that then replaces the shared reference. A transform already
		// present gets a new blocker with the new radius.
		var newBlockers = new List<MovingBlocker>(_movingBlockers);
		for (var i = 0; i < newBlockers.Count; i++)
		{
			if (newBlockers[i].Transform == transform)
			{
				newBlockers[i] = new MovingBlocker(transform, radius);
				_movingBlockers = newBlockers;
				return;
			}
		}

		newBlockers.Add(new MovingBlocker(transform, radius));
		_movingBlockers = newBlockers;
	}

	public void RemoveMovingBlocker(Transform transform)
	{
		var newBlockers = new List<MovingBlocker>(_movingBlockers);
		for (var i = 0; i < newBlockers.Count; i++)
		{
			if (newBlockers[i].Transform == transform)
			{
				newBlockers.RemoveAt(i);
				_movingBlockers = newBlockers;
				return;
			}
		}
	}

	public void InitializeAndClear()
	{
		_tasks = new ConcurrentQueue<IPathfindingTask>();
		_blockedPaths = new Dictionary<MonoBehaviour, List<GridNode>>();
		_blockedPathWeight = new Dictionary<MonoBehaviour, float>();
		// Rebuilds neighbour references from the serialized indexes and zeroes penalties before
		// the thread starts reading them.
		foreach (var node in NodeGrid)
        {
            node.LoadChildrenFromIndex(NodeGrid);
		    node.MovementPenaltyFactor = 0;
		}
		_doneRequests = new ConcurrentQueue<IPathfindingTask>();

		_stopThread = false;
		_thread = new Thread(() => DoPathfindingJobs(NodeGrid)){Priority = System.Threading.ThreadPriority.BelowNormal};
		_thread.Start();
		_initialized = true;
		SingletonAutoInstance<UnityUpdateHelper>.Instance.OnUpdate += Update;
		SingletonAutoInstance<UnityUpdateHelper>.Instance.OnGameEnd += StopPathfinding;
		CollidersPerLayer = new Dictionary<GridNode, Dictionary<int, List<Collider>>>();
		// Registered moving blockers are cleared as well.
		_movingBlockers = new List<MovingBlocker>();
	}

	public void DoNodeGridGizmos(LayerMask gizmosPreviewLayers, bool drawMovingBlockers)
	{
		var active = 0;
		for (var i = 0; i < NodeGrid.Length; i++)
		{
			var node = NodeGrid[i];
			// Grey means no baked layer matches the preview mask, blue means one does, and yellow
			// means the node is inside a moving blocker.
			var color = (node.CollisionMask & (int) gizmosPreviewLayers) == 0 ? Color.grey : Color.blue;
			if (drawMovingBlockers && IsPositionInMovingBlocker(node.Position))
			{
				color = Color.yellow;
			}

			if (color != Color.grey)
			{
				active++;
			}
			Gizmos.color = color;
			Gizmos.DrawCube(node.Position, Vector3.one);
		}
	}

	public void BakeCollisionMaskIntoGrid(int layer, int collisionMask, int radius)
	{
		for (var i = 0; i < NodeGrid.Length; i++)
		{
			var node = NodeGrid[i];
			var colliders = Physics.OverlapSphere(node.Position, radius, collisionMask);
			if (colliders.Length > 0)
			{
				// Any node with a collider of collisionMask within radius gets the whole mask ORed
				// in. Each collider is recorded under the layer key, so ColliderDestroyRequest can
				// later rebuild the mask from layers.
				node.CollisionMask |= collisionMask;

				for (var j = 0; j < colliders.Length; j++)
				{
					var collider = colliders[j];
					if (!CollidersPerLayer.ContainsKey(node))
					{
						CollidersPerLayer[node] = new Dictionary<int, List<Collider>>();
					}

					if (!CollidersPerLayer[node].ContainsKey(layer))
					{
						CollidersPerLayer[node][layer] = new List<Collider>(4);
					}

					CollidersPerLayer[node][layer].Add(collider);
				}
			}
		}
	}

	public void DestroyCollider(Collider collider)
	{
		// Removal is queued on the worker so it runs between searches rather than during one.
		PathFindingManager.Instance.ScheduleRequest(new ColliderDestroyRequest(collider.gameObject.layer, collider));
	}

	private void StopPathfinding()
	{
		_stopThread = true;
		// Join blocks the main thread until the worker finishes its current pass.
		_thread.Join();
	}
	#endregion

	#region Map Extracting

	[Inspect]
	private void BakeNodeGrid()
	{
		// One node per distinct vertex of the unit-sphere mesh, lifted to the planet surface; seam
		// duplicates share a node. Children are the nodes across each triangle edge.
		var vertices = _mesh.vertices;
		var triangles = _mesh.triangles;
		var nodeOfPosition = new Dictionary<Vector3, int>();
		var nodeOfVertex = new int[vertices.Length];
		var nodes = new List<GridNode>();
		for (var i = 0; i < vertices.Length; i++)
		{
			if (!nodeOfPosition.TryGetValue(vertices[i], out nodeOfVertex[i]))
			{
				nodeOfVertex[i] = nodeOfPosition[vertices[i]] = nodes.Count;
				nodes.Add(new GridNode {Position = vertices[i].normalized * PlanetRadius});
			}
		}

		var children = nodes.Select(n => new HashSet<int>()).ToArray();
		for (var i = 0; i < triangles.Length; i++)
		{
			// Each edge runs to the next corner of the same triangle, wrapping at the third:
			// indexes 3, 4, 5 give 3→4, 4→5 and 5→3.
			int from = nodeOfVertex[triangles[i]], to = nodeOfVertex[triangles[i % 3 == 2 ? i - 2 : i + 1]];
			if (from != to)
			{
				children[from].Add(to);
				children[to].Add(from);
			}
		}

		_nodeGrid = nodes.ToArray();
		for (var i = 0; i < _nodeGrid.Length; i++)
		{
			_nodeGrid[i].SetChildren(children[i].Select(c => _nodeGrid[c]));
			// Stores neighbours as indexes so they survive serialization of _nodeGrid.
			_nodeGrid[i].SaveChildrenToIndex(_nodeGrid);
		}
	}
	#endregion
}

public class ColliderDestroyRequest : IPathfindingTask
{
	private readonly int _layer;
	private readonly Collider _collider;

	public ColliderDestroyRequest(int layer, Collider collider)
	{
		_layer = layer;
		_collider = collider;
	}

	/// <summary>
	/// Removes the collider from every node's record. When a layer loses its last collider, that
	/// layer is dropped and the node's mask is rebuilt from the remaining layers. A node with no
	/// layers left is removed from the map.
	/// </summary>
	public void DoTask(AStar<GridNode> aStarHandler, GridNode[] nodeGrid)
	{
		for (var i = 0; i < nodeGrid.Length; i++)
		{
			var node = nodeGrid[i];
			if (PathFindingManager.CollidersPerLayer.ContainsKey(node))
			{
				if (PathFindingManager.CollidersPerLayer[node].ContainsKey(_layer)
				    && PathFindingManager.CollidersPerLayer[node][_layer].Contains(_collider))
				{
					PathFindingManager.CollidersPerLayer[node][_layer].Remove(_collider);
					if (PathFindingManager.CollidersPerLayer[node][_layer].Count == 0)
					{
						PathFindingManager.CollidersPerLayer[node].Remove(_layer);
						var layerMask = 0;
						foreach (var layerColliders in PathFindingManager.CollidersPerLayer[node])
						{
							// Rebuilds the mask from the remaining layers (keys are layer indexes).
							layerMask |= 1 << layerColliders.Key;
						}
						node.CollisionMask = layerMask;
						if (PathFindingManager.CollidersPerLayer[node].Count == 0)
						{
							PathFindingManager.CollidersPerLayer.Remove(node);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Nothing needs to be delivered on the main thread for this task.
	/// </summary>
	public void DoOnFinishedEvent()
	{
	}
}
