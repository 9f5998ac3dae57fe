using System.Collections.Generic;

namespace AStar
{
    public enum State
    {
        GoalFound,
        Failed
    }

    /// <summary>
    /// A* search over the node grid. The search state (open, closed, costs, parent) lives on the
    /// nodes, which the caller clears before each Run. Nodes closed for the mask are not entered.
    /// </summary>
    public class AStar<T> where T : GridNode
    {
        private T _start;
        private T _goal;
        private GridNode _found;

        public void Setup(T start, T goal)
        {
            _start = start;
            _goal = goal;
            _found = null;
        }

        public State Run(int mask)
        {
            _found = null;
            if (_start == null || _goal == null) return State.Failed;

            // Entries whose node has left the open list since are stale and skipped.
            var open = new PriorityQueue<GridNode, float>();
            _start.Parent = null;
            // Restarts the cost at zero (plus the start's penalty), whatever an earlier run left.
            _start.SetMovementCost(new GridNode {Position = _start.Position});
            _start.SetEstimatedCost(_goal);
            _start.SetOpenList(true);
            open.Enqueue(_start, _start.TotalCost);
            GridNode node;
            while (open.TryDequeue(out node, out _))
            {
                if (!node.IsOpenList()) continue;
                node.SetOpenList(false);
                node.SetClosedList(true);
                if (node.IsGoal(_goal))
                {
                    _found = node;
                    return State.GoalFound;
                }

                foreach (var child in node.Children)
                {
                    if (child.IsClosedList(mask)) continue;
                    if (!child.IsOpenList())
                    {
                        child.Parent = node;
                        child.SetMovementCost(node);
                        child.SetEstimatedCost(_goal);
                        child.SetOpenList(true);
                    }
                    else
                    {
                        // Keeps the cheaper of the old and the new route.
                        var oldCost = child.TotalCost;
                        child.SetMovementCost(node);
                        if (child.TotalCost >= oldCost)
                        {
                            child.SetMovementCost(child.Parent);
                            continue;
                        }
                        child.Parent = node;
                    }
                    open.Enqueue(child, child.TotalCost);
                }
            }
            return State.Failed;
        }

        /// <summary>
        /// The nodes from start to goal, or null when the last Run found no path.
        /// </summary>
        public IEnumerable<T> GetPath()
        {
            if (_found == null) return null;
            var path = new List<T>();
            for (var node = _found; node != null; node = node.Parent)
            {
                path.Add((T)node);
            }
            path.Reverse();
            return path;
        }
    }
}
