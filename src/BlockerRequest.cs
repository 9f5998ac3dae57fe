using AStar;
using UnityEngine;

/// <summary>
/// Adds or removes a collision mask on every node within a radius of a point, e.g. around a landed
/// bomb or a crater. Like ColliderDestroyRequest it runs on the pathfinding worker, between searches.
/// </summary>
public class BlockerRequest : IPathfindingTask
{
	public enum Operation
	{
		Add,
		Remove
	}

	private readonly Vector3 _position;
	private readonly float _radius;
	private readonly int _layerMask;
	private readonly Operation _operation;

	public BlockerRequest(Vector3 position, float radius, int layerMask, Operation operation)
	{
		_position = position;
		_radius = radius;
		_layerMask = layerMask;
		_operation = operation;
	}

	/// <summary>
	/// The same area and mask, cleared instead of set.
	/// </summary>
	public BlockerRequest GetRemoveRequest()
	{
		return new BlockerRequest(_position, _radius, _layerMask, Operation.Remove);
	}

	public void DoTask(AStar<GridNode> aStarHandler, GridNode[] nodeGrid)
	{
		for (var i = 0; i < nodeGrid.Length; i++)
		{
			var node = nodeGrid[i];
			if (Vector3.Distance(node.Position, _position) < _radius)
			{
				node.CollisionMask = _operation == Operation.Add ? node.CollisionMask | _layerMask : node.CollisionMask & ~_layerMask;
			}
		}
	}

	public void DoOnFinishedEvent()
	{
	}
}
