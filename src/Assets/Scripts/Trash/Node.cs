/*
 * A grid search node for four-way steps, scored as path cost plus Manhattan distance to the
 * target. GenerateNextNodes yields in-bounds neighbours whose location the shared NodeMap does not
 * yet hold, each costing one plus the grid value of the cell entered. Expand records this node's
 * location in that map at z 0. CompareTo orders nodes for a list whose end holds the best one, and
 * equality goes by location alone. CameFrom links each node back toward the start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class Node : IComparable<Node>
    {
        private static readonly Vector2Int[] Steps = { new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, 1), new Vector2Int(0, -1) };

        private readonly NodeMap map;
        private readonly Vector2Int target;
        private readonly int cost;
        private readonly int estimate;

        public Vector2Int Location { get; private set; }
        public Node CameFrom { get; private set; }
        public int TotalCost => cost + estimate;

        public Node(Vector2Int from, ref NodeMap map, int[,] grid, Vector2Int target) : this(from, null, map, target, 0)
        {
        }

        private Node(Vector2Int location, Node cameFrom, NodeMap map, Vector2Int target, int cost)
        {
            Location = location;
            CameFrom = cameFrom;
            this.map = map;
            this.target = target;
            this.cost = cost;
            // Manhattan distance: location (1, 2) with target (4, 0) gives 3 + 2 = 5.
            estimate = Mathf.Abs(target.x - location.x) + Mathf.Abs(target.y - location.y);
        }

        public void Expand()
        {
            map.AddNode(new LocationNode(new global::Location(Location.x, Location.y, 0)));
        }

        // filled cells of the grid are not walls, they cost more to cross
        public IEnumerable<Node> GenerateNextNodes(int[,] grid)
        {
            foreach (Vector2Int step in Steps)
            {
                Vector2Int next = Location + step;
                if (next.x < 0 || next.y < 0 || next.x >= grid.GetLength(0) || next.y >= grid.GetLength(1)
                    || map.HasNode(new global::Location(next.x, next.y, 0)))
                {
                    continue;
                }
                // Example: cost 3 entering a cell of value 2 gives 3 + 1 + 2 = 6.
                yield return new Node(next, this, map, target, cost + 1 + grid[next.x, next.y]);
            }
        }

        // the best node sorts last
        public int CompareTo(Node other)
        {
            // Operands are reversed, so higher totals sort first; on equal totals the node with
            // the lower estimate sorts later.
            int result = other.TotalCost.CompareTo(TotalCost);
            return result != 0 ? result : other.estimate.CompareTo(estimate);
        }

        public override bool Equals(object obj)
        {
            return obj is Node node && node.Location == Location;
        }

        public override int GetHashCode()
        {
            return Location.GetHashCode();
        }
    }
}
