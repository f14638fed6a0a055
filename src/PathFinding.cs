using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A* route search over locations that name their own neighbours. The caller's Location type
/// decides which places are joined and how far the goal is estimated to be; its Node type decides
/// what each step costs.
/// </summary>
public static class PathFinding
{
	/// <summary>
	/// A place a route can pass through.
	/// </summary>
	public interface Location
	{
		/// <summary>
		/// World position of the place. The found route is the list of these positions.
		/// </summary>
		Vector2 Position { get; }

		/// <summary>
		/// The places reachable in one step from here, when heading for target.
		/// </summary>
		List<Location> GetJoinLocation(Location target);

		/// <summary>
		/// Estimated remaining cost from here to target.
		/// </summary>
		float CulculateHeuristic(Location target);

		/// <summary>
		/// True when loc is the same place as this one.
		/// </summary>
		bool Equals(Location loc);
	}

	/// <summary>
	/// A location reached during the search, with the cost of the cheapest known way there.
	/// </summary>
	public abstract class Node
	{
		/// <summary>
		/// Cost from the start to this node.
		/// </summary>
		protected float cost;

		internal Location location;

		internal Node parent;

		internal float heuristic;

		internal bool closed;

		protected Node()
		{
		}

		public float Cost
		{
			get { return cost; }
		}

		/// <summary>
		/// Cost from the start to joinLoc when stepping there from this node.
		/// </summary>
		public abstract float CalculateJoinCost(Location joinLoc);

		internal float Score
		{
			get { return cost + heuristic; }
		}

		internal void Set(Location location, Node parent, float cost, float heuristic)
		{
			this.location = location;
			this.parent = parent;
			this.cost = cost;
			this.heuristic = heuristic;
		}
	}

	/// <summary>
	/// Side of the cells that nodes are filed under by position. Locations that are the same place
	/// lie within a unit or so of each other, so looking in the neighbouring cells finds them.
	/// </summary>
	private const float cellSize = 8f;

	/// <summary>
	/// Searches the cheapest route from start to target and returns the positions of its
	/// locations, start first and target last. Returns an empty list when target cannot be
	/// reached.
	/// </summary>
	public static List<Vector2> SearchPath<TLocation, TNode>(TLocation start, TLocation target)
		where TLocation : Location
		where TNode : Node, new()
	{
		var result = new List<Vector2>();
		if (start == null || target == null)
		{
			return result;
		}

		var table = new Dictionary<long, List<Node>>();
		var open = new PriorityQueue<Node, (float, float)>();

		TNode startNode = new TNode();
		startNode.Set(start, null, 0f, start.CulculateHeuristic(target));
		AddNode(table, startNode);
		open.Enqueue(startNode, (startNode.Score, startNode.heuristic));

		while (open.Count > 0)
		{
			Node node = open.Dequeue();
			// A node is queued again each time a cheaper way to it is found; the older entries
			// are skipped.
			if (node.closed)
			{
				continue;
			}
			node.closed = true;

			if (node.location.Equals(target))
			{
				for (Node n = node; n != null; n = n.parent)
				{
					result.Add(n.location.Position);
				}
				result.Reverse();
				return result;
			}

			List<Location> joins = node.location.GetJoinLocation(target);
			if (joins == null)
			{
				continue;
			}

			foreach (Location join in joins)
			{
				float joinCost = node.CalculateJoinCost(join);
				Node known = FindNode(table, join);
				if (known != null)
				{
					if (known.closed || known.Cost <= joinCost)
					{
						continue;
					}
					known.Set(known.location, node, joinCost, known.heuristic);
					open.Enqueue(known, (known.Score, known.heuristic));
					continue;
				}

				TNode joinNode = new TNode();
				joinNode.Set(join, node, joinCost, join.CulculateHeuristic(target));
				AddNode(table, joinNode);
				open.Enqueue(joinNode, (joinNode.Score, joinNode.heuristic));
			}
		}

		return result;
	}

	private static long CellKey(int x, int y)
	{
		return ((long)x << 32) ^ (uint)y;
	}

	private static void AddNode(Dictionary<long, List<Node>> table, Node node)
	{
		Vector2 pos = node.location.Position;
		long key = CellKey((int)System.Math.Floor(pos.x / cellSize), (int)System.Math.Floor(pos.y / cellSize));
		List<Node> cell;
		if (!table.TryGetValue(key, out cell))
		{
			cell = new List<Node>();
			table.Add(key, cell);
		}
		cell.Add(node);
	}

	private static Node FindNode(Dictionary<long, List<Node>> table, Location location)
	{
		Vector2 pos = location.Position;
		int cx = (int)System.Math.Floor(pos.x / cellSize);
		int cy = (int)System.Math.Floor(pos.y / cellSize);
		for (int x = cx - 1; x <= cx + 1; ++x)
		{
			for (int y = cy - 1; y <= cy + 1; ++y)
			{
				List<Node> cell;
				if (!table.TryGetValue(CellKey(x, y), out cell))
				{
					continue;
				}
				foreach (Node node in cell)
				{
					if (node.location.Equals(location))
					{
						return node;
					}
				}
			}
		}
		return null;
	}
}
