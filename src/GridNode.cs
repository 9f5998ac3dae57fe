/*
 * Node of a navigation graph over a planet surface that also carries the A* bookkeeping for one
 * search: open and closed flags, parent, movement cost and heuristic. At runtime, neighbours are
 * object references. For serialization they are stored as indexes into the grid array.
 * SaveChildrenToIndex and LoadChildrenFromIndex convert between the two forms, so both must be
 * given the same array.
 */
using System.Linq;

[System.Serializable]
public class GridNode
{
	[UnityEngine.SerializeField]
	public UnityEngine.Vector3 Position;
	
	/// <summary>
	/// This is the serialized form of the neighbours. _children stays null until SetChildren or
	/// LoadChildrenFromIndex runs.
	/// </summary>
	[UnityEngine.SerializeField]
	private int[] _childIndexes;

	[System.NonSerialized]
	private System.Collections.Generic.List<GridNode> _children;
	
	[System.NonSerialized]
	public int CollisionMask;
	
	private bool _isOpenList;
	private bool _isClosedList;
	public float MovementPenaltyFactor;

	public float TotalCost
	{
		get { return MovementCost + EstimatedCost; }
	}

	public System.Collections.Generic.IEnumerable<GridNode> Children
	{
		get
		{
			return _children;
		}
		private set
		{
			_children = value.ToList();
		}
	}

	private float EstimatedCost { get; set; }
	private float MovementCost { get; set; }
	public GridNode Parent { get; set; }

	public bool IsOpenList()
	{
		return _isOpenList;
	}

	public void SetOpenList(bool value)
	{
		_isOpenList = value;
	}

	public bool IsClosedList(int mask)
	{
		// A node counts as closed if any bit of mask matches its baked CollisionMask, if the
		// search closed it, or if a moving blocker covers its position.
		return (CollisionMask & mask) > 0 || _isClosedList || PathFindingManager.IsPositionInMovingBlocker(Position);
	}

	public void SetClosedList(bool value)
	{
		_isClosedList = value;
	}

	public void SetMovementCost(GridNode parent)
	{
		// The cost of reaching this node is the parent's cost plus the straight-line step plus
		// this node's penalty, which other agents' paths raise.
		MovementCost = parent.MovementCost + UnityEngine.Vector3.Distance(Position, parent.Position) + MovementPenaltyFactor;
	}

	public void SetEstimatedCost(GridNode goal)
	{
		// The heuristic is arc length on a sphere of this node's radius: 90° at radius 82 gives
		// 0.25 × 2π × 82 ≈ 128.8.
		EstimatedCost = UnityEngine.Vector3.Angle(Position, goal.Position)/360.0f * 2 * UnityEngine.Mathf.PI * Position.magnitude;
	}

	public void SetChildren(System.Collections.Generic.IEnumerable<GridNode> children)
	{
		Children = children;
	}

	public bool IsGoal(GridNode goal)
	{
		return IsEqual(goal);
	}

	public void AddChildren(GridNode newChild)
	{
		var children = Children.ToList();
		children.Add(newChild);
		// GridNode does not override Equals, so Distinct drops only the same instance added twice.
		children = children.Distinct().ToList();
		Children = children;
	}

	public void RemoveSelfLinks()
	{
		// Drops neighbours whose position exactly equals this node's.
		Children = Children.Where(i => i.Position != Position).ToList();
	}

	public void SaveChildrenToIndex(GridNode[] nodes)
	{
		// IndexOf matches by reference. Children missing from the array get -1 and are filtered
		// out on the next line.
		_childIndexes = _children.Select(c => nodes.ToList().IndexOf(c)).ToArray();
		_childIndexes = _childIndexes.Where(i => i >= 0).ToArray();
	}

	public void LoadChildrenFromIndex(GridNode[] nodes)
	{
		_children = _childIndexes.Select(i => nodes[i]).ToList();
	}

	#region Helpers

	private bool IsEqual (GridNode goal)
	{
		// A different instance at the same position also counts as the goal.
		return (goal == this) || goal.Position == Position;
	}
	#endregion
}
