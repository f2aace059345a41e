/*
 * Finds a route across a grid map by repeatedly expanding the best open candidate node, then
 * follows each node's CameFrom link back from the target to build the list of cells to visit.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Pathfinding
{
	public class AStarPathfinding
	{
		private List<Node> openList = new List<Node> ();

		public List<Vector2Int> FindPath (Vector2Int fromLocation, Vector2Int targetLocation, int[,] map)
		{
			this.openList.Clear ();
			NodeMap nodeMap = new NodeMap ();
			Node node = new Node (fromLocation, ref nodeMap, map,targetLocation);
			node.Expand ();
			while (node.Location != targetLocation) {
				openList.AddRange(node.GenerateNextNodes(map).Except(openList));
				if(openList.Count == 0)
					break;
				// After sorting, the node taken is the last one, so the Node ordering decides
				// which candidate gets expanded next.
				openList.Sort();
				int nodeIndex = openList.Count-1;
				Node nextNode = this.openList[nodeIndex];
				nextNode.Expand();
				node = nextNode;
				this.openList.RemoveAt (nodeIndex);
			}
			// This is reached only when the open list ran empty before the target was expanded.
			if (node.Location != targetLocation) {
                Debug.LogError($"Can't find a path from {fromLocation} to {targetLocation}.");
				return null;
			}
			List<Vector2Int> result = new List<Vector2Int> ();
			Node next;
			for(Node n = node; n != null; n = next){
				result.Add (n.Location);
				next = n.CameFrom;
			}
			result.Reverse ();
			// Drops the starting cell so the route begins with the first step. If the start equals
			// the target, the result is an empty list.
			result.RemoveAt (0);
			return result;
		}
	}
}
