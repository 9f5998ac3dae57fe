/*
 * Defines the task contract for the pathfinding thread and a path request that implements it.
 * DoTask runs on the worker thread: it resets search state on all nodes, snaps start and end to
 * the nearest open nodes, runs A* and stores a NavPath. DoOnFinishedEvent runs later on the main
 * thread, from the manager's Update, and hands that path to the callback. Each request also moves
 * the path penalty its agent adds to nodes, so other agents tend to route around it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AStar;
using UnityEngine;

public interface IPathfindingTask
{
	void DoTask(AStar<GridNode> aStarHandler, GridNode[] nodeGrid);
	void DoOnFinishedEvent();
}

public class NavPathRequest : IPathfindingTask
{
	public readonly Vector3 EndPosition;
	public readonly int Mask;
	public readonly MonoBehaviour MonoBehaviour;
	public readonly float PathBlockingWeight;
	public readonly Vector3 StartPosition;
	public NavPathRequestStatus Status;
	public readonly Transform Transform;
	private readonly Action<NavPath> OnPathFound;
	private NavPath _navPath;

	public NavPathRequest(Vector3 start, Vector3 end, Action<NavPath> onPathFound, int mask, float pathBlockingWeight,
		MonoBehaviour monoBehaviour, Transform transform)
	{
		StartPosition = start;
		EndPosition = end;
		Status = NavPathRequestStatus.Sceduled;
		OnPathFound = onPathFound;
		Mask = mask;
		PathBlockingWeight = pathBlockingWeight;
		MonoBehaviour = monoBehaviour;
		Transform = transform;
	}

	public void DoOnFinishedEvent()
	{
		if (_navPath != null)
		{
			// CreationTime is stamped when the path is delivered on the main thread, not when it
			// was computed.
			_navPath.CreationTime = Time.time;
			OnPathFound(_navPath);
		}
	}

	private void SetPath(NavPath navPath)
	{
		_navPath = navPath;
	}

	public void DoTask(AStar<GridNode> aStarHandler, GridNode[] nodeGrid)
	{
		// IsPositionInMovingBlocker reads this field so the requester's own blocker does not close
		// the nodes around it. It is cleared right after Run.
		PathFindingManager.CurrentPathfindingRequest = this;
		// Subtracts the penalty left by this agent's previous path, so the agent is not pushed off
		// its own old route.
		PathFindingManager.CleanOldBlockerWeight(this);

		Status = NavPathRequestStatus.InProgress;

		// The A* handler and the nodes are reused across requests, so flags and parents from the
		// last search must be cleared first.
		for (var i = 0; i < nodeGrid.Length; i++)
		{
			nodeGrid[i].SetClosedList(false);
			nodeGrid[i].SetOpenList(false);
			nodeGrid[i].Parent = null;
		}

		// All nodes lie at one radius, so the node nearest to the unit direction is the one at the
		// smallest angle. The result is null if every node is closed.
		var startNode = PathFindingManager.GetGridNode(StartPosition.normalized, nodeGrid, Mask);
		var goalNode = PathFindingManager.GetGridNode(EndPosition.normalized, nodeGrid, Mask);
		aStarHandler.Setup(startNode, goalNode);

		var pathState = aStarHandler.Run(Mask);
		PathFindingManager.CurrentPathfindingRequest = null;

		var navPath = new NavPath();
		// Any state other than GoalFound gives Error, but waypoints are still built from whatever
		// GetPath returns.
		navPath.Result = pathState == State.GoalFound ? NavPathResult.Success : NavPathResult.Error;
		var path = aStarHandler.GetPath();
		List<GridNode> waypoints;

		if (path == null)
		{
			waypoints = new List<GridNode>();
		}
		else
		{
			waypoints = path.ToList();
			PathFindingManager.MarkNewBlockerWeight(this, waypoints);
		}

		// The exact EndPosition is always appended, so Waypoints has at least one entry even when
		// there is no path.
		waypoints.Add(new GridNode {Position = EndPosition});
		navPath.Waypoints = waypoints.Select(node => node.Position).ToArray();
		navPath.TargetPoint = EndPosition;

		SetPath(navPath);
		Status = NavPathRequestStatus.Done;
	}
}
