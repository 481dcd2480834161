/*
 * Stores a battle map as a flat Node array where row i (0 to width-1) and column j (0 to lenght-1)
 * sit at index i * lenght + j, and answers neighbour, lookup and path queries over it. CreateGrid
 * fills the array first, because SetNames and PopulateConnections both walk it; Initialization
 * reruns only the connection pass on nodes already present. PopulateConnections gives each node
 * two neighbour arrays, one honouring the node's blocked directions and one ignoring them. GetPath
 * and GetPathIgnoringObstales run a Dijkstra search over those links, using tile transition costs
 * plus small penalties, and ReconstructPath turns the predecessor map into an ordered route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Library.Utils;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Grid
{
	/// <summary>
	/// A two-dimensional grid of Nodes stored in a one-dimensional array
	/// </summary>
	[Serializable]
	public class Grid : IGrid
	{
		// Constants for direction
		public const int MIDDLE = -1;
        /// <summary>
        /// Directions run clockwise from 0, and odd values are the diagonals, which ExtraCost
        /// relies on. NORTH and SOUTH move along j; EAST and WEST move along i.
        /// </summary>
        public const int NORTH = 0;
        public const int NORTH_EAST = 1;
        public const int EAST = 2;
        public const int SOUTH_EAST = 3;
        public const int SOUTH = 4;
        public const int SOUTH_WEST = 5;
        public const int WEST = 6;
        public const int NORTH_WEST = 7;
        /// <summary>
        /// Sizes both per-node neighbour arrays built in PopulateConnections.
        /// </summary>
        public const int MAX_CONNECTIONS = 8;
        /// <summary>
        /// Added to a step when the entered node borders an enemy unit on the mover's level.
        /// </summary>
        public const float ZOC_ADDITIONAL_COST = 0.1f;
        /// <summary>
        /// Read only by GetPathIgnoringObstales, and charged when the entered node's level differs
        /// from the origin's level.
        /// </summary>
        public const float LEVEL_CHANGE_COST = 0.5f;
        /// <summary>
        /// Charged when the node being left is on fire, not the node being entered.
        /// </summary>
        public const float FIRE_COST = 0.2f;

		// Size of grid in tiles
		[SerializeField] [HideInInspector] private int lenght;
        /// <summary>
        /// width counts rows (index i) and lenght counts columns (index j); together they fix the
        /// flat index i * lenght + j.
        /// </summary>
        [SerializeField] [HideInInspector] private int width;
        
        public int Lenght => lenght;
        public int Width => width;

        /// <summary>
        /// Flat storage whose length is expected to be width * lenght.
        /// </summary>
        [SerializeField] private Node[] nodes;
        
        /// <summary>
        /// World spacing between adjacent node centres, used by SetNodePositions.
        /// </summary>
        public const float NODE_DISTANCE = 1.5f;

        /// <summary>
        /// Sums only tile-type transition costs between consecutive nodes, without the diagonal,
        /// zone or fire extras the searches add, so it can differ from the distance a search used.
        /// A null path costs infinity, and a path of zero or one node costs 0.
        /// </summary>
        public float GetPathCost(List<Node> path) {
	        float cost = 0;
	        
	        if (path == null) {
		        cost = float.PositiveInfinity;
	        } else {
		        for (int i = 0; i < path.Count - 1; ++i) {
			        cost += TileTypeUtil.GetTransitionCost(path[i].tileType, path[i + 1].tileType);
		        }
	        }

	        return cost;
        }

        /// <summary>
        /// Rebuilds neighbour links on the existing array without recreating or renaming nodes.
        /// </summary>
        public void Initialization() {
	        PopulateConnections();
        }

        /// <summary>
        /// Null slots are skipped so a partly filled array doesn't throw.
        /// </summary>
        public void SetNodeEffectCallback(Action<ActionEffect> applyEffect) {
	        GetAllNodes().Where(n => n != null).ToList().ForEach(n => n.applyEffect = applyEffect);
        }

        public Node[] GetAllNodes() {
			return nodes;
		}

		/// <summary>
		/// Create all new nodes for the grid and populate their connections
		/// </summary>
		/// <param name="width">Rows in grid</param>
		/// <param name="length">Columns in grid</param>
		public void CreateGrid(int width, int length)
		{
			// Create nodes
			this.lenght = length;
            // Sizes must be set before CreateNodes, SetNames and PopulateConnections, which all
            // read them.
            this.width = width;
			nodes = new Node[length * width];
            CreateNodes();
			SetNames();

			PopulateConnections();
		}

        /// <summary>
        /// Same build sequence as the other overload, but takes existing nodes from a
        /// two-dimensional array instead of making new ones.
        /// </summary>
        public void CreateGrid(int width, int length, Node[,] dataNodesNodes)
        {
            this.lenght = length;
            this.width = width;
            nodes = new Node[length * width];
            CreateNodes(dataNodesNodes);
            SetNames();
            
            PopulateConnections();
        }

        /// <summary>
        /// Places node (i, j) at basePosition plus NODE_DISTANCE * i on x and NODE_DISTANCE * j on
        /// z. For example, (2, 3) lands at base + (3.0, 0, 4.5). Both heights are passed on to each
        /// node.
        /// </summary>
        public void SetNodePositions(Vector3 basePosition, Transform root, float elevatedTileHeight = 1.5f, float sunkenTileHeight = 1f)
        {
	        for (int i = 0; i < width; i++)
	        {
		        for (int j = 0; j < lenght; j++)
		        {
			        nodes[i * lenght + j].SetPosition(new Vector3(basePosition.x + NODE_DISTANCE * i, basePosition.y, basePosition.z + j * NODE_DISTANCE),root, elevatedTileHeight, sunkenTileHeight);
		        }
	        }
        }

        /// <summary>
        /// Set the names for each node starting from A0 to MAXxMAX
        /// </summary>
        public void SetNames() {
			for (var i = 0; i < nodes.Length; ++i) {
				// The row letter comes from i / lenght and the number from i % lenght; with lenght
				// 10, index 23 becomes "C3". GetNode(string) searches by these names.
				nodes[i].name = $"{(char) ('A' + (ushort)(i / lenght))}{i % lenght}";
			}
        }

        public void CreateNodes()
        {
	        for (var i = 0; i < width; ++i)
	        {
		        for (var j = 0; j < lenght; ++j)
		        {
			        nodes[i * lenght + j] = new Node();
		        }
	        }
        }
        
        public void CreateNodes(Node[,] dataNodesNodes)
        {
	        for (var i = 0; i < width; ++i)
	        {
		        for (var j = 0; j < lenght; ++j)
		        {
			        // The source array is indexed column first, so with lenght 4 the node at flat
			        // index 1 * 4 + 2 comes from dataNodesNodes[2, 1].
			        nodes[i * lenght + j] = dataNodesNodes[j,i];
		        }
	        }
        }
        
        /// <summary>
        /// Safe version of GetNode(int i, int j) which returns null on blocked paths
        /// </summary>
        /// <param name="fromNode">Starting node</param>
        /// <param name="i">First element of target node</param>
        /// <param name="j">Second element of target node</param>
        /// <param name="direction">Direction in which we are trying to reach j</param>
        /// <returns>The target node or null</returns>
        public Node GetNode(Node fromNode, int i, int j, int direction)
        {
	        // Returns null when the starting node blocks leaving in that direction, whether or not
	        // a node exists there.
	        if (fromNode.IsNotPassableFromDirection(direction))
	        {
		        return null;
	        }

	        return GetNode(i, j, direction);
        }

        /// <summary>
        /// Get the node at position 
        /// </summary>
        /// <param name="i">Row of node to return</param>
        /// <param name="j">Column of node to return</param>
        /// <returns>Node at position nodes[i][j]</returns>
        public Node GetNode(int i, int j)
        {
            // The j >= lenght test matters because (i, lenght) would otherwise alias (i + 1, 0) in
            // the flat array. Any out-of-range pair returns null.
            if (i * lenght + j < 0 || i < 0 || j < 0 || j >= lenght || i >= width)
            {
                return null;
            }
            else
            {
            	// Also returns null when the array is shorter than width * lenght.
            	if (i * lenght + j >= nodes.Length) {
            		return null;
            	}
	            return nodes[i * lenght + j];
            }
        }

        /// <summary>
        /// Runs no bounds checks. A column past the end reads the next row's node, and an index
        /// outside the array throws IndexOutOfRangeException.
        /// </summary>
        public Node GetNodeUnsafe(int i, int j)
        {
	        return nodes[i * lenght + j];
        }
        
        /// <summary>
        /// Reads the coordinates stored on the node instead of searching the array.
        /// </summary>
        public Tuple<int, int> FindNodeIndex(Node node)
        {
	        return new Tuple<int, int>(node.I, node.J);
        }
        
        /// <summary>
        /// Get the node in a direction 
        /// </summary>
        /// <param name="i">Row of node to return</param>
        /// <param name="j">Column of node to return</param>
        /// <param name="direction">
        /// Integers representing direction from the middle node:
        /// with 0-7 being directions clockwise starting from 0 being directly north.
        /// </param>
        /// <returns>The node in the direction from i, j</returns>
        public Node GetNode(int i, int j, int direction)
        {
            // MIDDLE, or any value outside 0 to 7, yields null. Steps off the grid edge also yield
            // null through GetNode(i, j).
            return direction switch
            {
                NORTH => GetNode(i, j + 1),
                NORTH_EAST => GetNode(i + 1, j + 1),
                EAST => GetNode(i + 1, j),
                SOUTH_EAST => GetNode(i + 1, j - 1),
                SOUTH => GetNode(i, j - 1),
                SOUTH_WEST => GetNode(i - 1, j - 1),
                WEST => GetNode(i - 1, j),
                NORTH_WEST => GetNode(i - 1, j + 1),
                _ => null
            };
        }

        /// <summary>
        /// Find a node by its identifying name
        /// </summary>
        /// <param name="name">Name of node</param>
        /// <returns>The node with the matching name, or null if no match</returns>
        public Node GetNode(string name)
        {
            // Linear scan that returns the first node whose name matches.
            for (var i = 0; i < width; ++i) {
                for (var j = 0; j < lenght; ++j) {
                    var currentNode = nodes[i * lenght + j];
                    if (currentNode.name == name) {
                        return currentNode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Populate connections for all nodes in the grid
        /// </summary>
        private void PopulateConnections()
        {
            for (var i = 0; i < width; ++i) {
                for (var j = 0; j < lenght; ++j) {
                    var beginNode = nodes[i * lenght + j];
                    
                    // neighbours leaves null in directions the node blocks, while neighboursReals
                    // holds every in-bounds neighbour. Grid edges are null in both.
                    var neighbours = new Node[MAX_CONNECTIONS];
                    var neighboursReals = new Node[MAX_CONNECTIONS];

                    neighbours[NORTH] = GetNode(beginNode, i, j, NORTH);
                    neighboursReals[NORTH] = GetNode(i, j, NORTH);

                    neighbours[NORTH_EAST] = GetNode(beginNode, i, j, NORTH_EAST);
                    neighboursReals[NORTH_EAST] = GetNode(i, j, NORTH_EAST);

                    neighbours[EAST] = GetNode(beginNode, i, j, EAST);
                    neighboursReals[EAST] = GetNode(i, j, EAST);

                    neighbours[SOUTH_EAST] = GetNode(beginNode, i, j, SOUTH_EAST);
                    neighboursReals[SOUTH_EAST] = GetNode(i, j, SOUTH_EAST);

                    neighbours[SOUTH] = GetNode(beginNode, i, j, SOUTH);
                    neighboursReals[SOUTH] = GetNode(i, j, SOUTH);

                    neighbours[SOUTH_WEST] = GetNode(beginNode, i, j, SOUTH_WEST);
                    neighboursReals[SOUTH_WEST] = GetNode(i, j, SOUTH_WEST);
                    
                    neighbours[WEST] = GetNode(beginNode, i, j, WEST);
                    neighboursReals[WEST] = GetNode(i, j, WEST);

                    neighbours[NORTH_WEST] = GetNode(beginNode, i, j, NORTH_WEST);
                    neighboursReals[NORTH_WEST] = GetNode(i, j, NORTH_WEST);

                    // Hands over the node's own coordinates along with both arrays.
                    beginNode.SetNeighbors(i, j, neighbours, neighboursReals);
                }
            }
        }

        /// <summary>
        /// Finds the shortest path between origin and goal
        /// </summary>
        /// <param name="origin">Origin node</param>
        /// <param name="goal">Target node</param>
        /// <param name="maxDistance">Max distance for target to be reached</param>
        /// <returns>The shortest path from origin to goal</returns>
        public List<Node> GetPath(Node origin, Node goal, int maxDistance = -1, bool ignoreStoppingTransitions = false, bool enableOnOccupied = false)
        {
	        // Dijkstra search: every node starts at infinite distance with no predecessor. Each
	        // round removes the unvisited node with the lowest distance by scanning the whole
	        // list, so one search costs roughly the square of the node count.
	        var unVisited = new List<Node>();
            var cameFrom = new Dictionary<Node, Node>();
            var distance = new Dictionary<Node, float>();

            // A Swimmer trait on the unit standing on origin is what allows entering tiles below
            // level 0.
            var unitTrait = (origin.GetActiveObject() as IUnit)?.GetTraitByType<Swimmer>();
            var isSwimmer = unitTrait != null;
            
            foreach (var node in nodes) {
                distance[node] = float.PositiveInfinity;
                cameFrom[node] = null;
                unVisited.Add(node);
            }

            // Origin is the only node with a finite distance at the start, so it is dequeued
            // first.
            distance[origin] = 0;

            while (unVisited.Count > 0) {

	            var stopForFighting =  false;
	            var node = unVisited[0];

	            for (var i = 1; i < unVisited.Count; ++i) {
		            var currentBest = unVisited[i];
		            // Strict less-than keeps the earliest node in the list on ties.
		            if (distance[currentBest] < distance[node]) {
			            node = currentBest;
		            }
	            }
        

				// Origin has no predecessor, so the stop test applies only to nodes reached by a
				// step.
				if (cameFrom[node] != null) {
		            var athleticUnit = (origin.GetActiveObject() as IUnit)?.GetTraitByType<Athletic>();
					// Without the Athletic trait, a node bordering an enemy unit on origin's level
					// becomes a stopping point. Airborne AIUnit movers are exempt.
					stopForFighting =  athleticUnit == null && node.Neighbours.ToList().Any(N => {
		               
			            if (N != null && N != origin && N.tileLevel == origin.tileLevel &&  N.GetActiveObject() != null 
			                && N.GetActiveObject() as IUnit != null  && N.GetActiveObject().IsEnemyTo(origin.GetActiveObject())) {
				            var aiUnit = origin.GetActiveObject() as AIUnit;
				            if (aiUnit == null || (aiUnit != null && !aiUnit.InAir)) {
					            return true;
				            }
                            
			            }

			            return false;
		            });

		            // A change of tile level from the predecessor also makes the node a stopping
		            // point. ignoreStoppingTransitions clears both conditions.
		            stopForFighting = ignoreStoppingTransitions ? false : stopForFighting || cameFrom[node].tileLevel != node.tileLevel;
				}
		        
                    

                unVisited.Remove(node);
                
                // The goal is tested before the stop check, so a stopping point can still be the
                // destination.
                if (goal == node) {
	                
                    // The cost is rounded before the comparison. With maxDistance 3, a cost of 3.4
                    // passes and 3.6 fails; Mathf.RoundToInt sends halves to the even number, so
                    // 3.5 becomes 4 and fails.
                    if (maxDistance >= 0 && Mathf.RoundToInt(distance[node]) > maxDistance) {
                        return null;
                    }
                    
                    // When goal equals origin, or goal kept infinite distance because nothing
                    // reached it, ReconstructPath finds no predecessor and returns null.
                    var reconstructedPath = ReconstructPath(cameFrom, node);
                    return reconstructedPath;
                }

                // A stopping point is settled but not expanded, so no route passes through it.
                if (stopForFighting) {
	                continue;
                }
                
                for (var i = 0; i < node.Neighbours.Length; i++)
                {
	                var neigbour = node.Neighbours[i];
	                // The link must exist in both directions, so a neighbour whose own list lacks
	                // this node is skipped.
	                var isConnected = neigbour != null && neigbour.Neighbours.Contains(node);
	                
	                // An occupant blocks the neighbour unless it is an IActivate that allows
	                // sharing space. enableOnOccupied lets occupied neighbours through anyway.
	                var containsObject = false; 
	                if (neigbour?.GetActiveObject() != null) {
		                var activate = neigbour.GetActiveObject() as IActivate;
		                if (activate != null) {
			                if (!activate.CanShareSpace) {
				                containsObject = true;
			                }
		                }
		                else {
			                containsObject = true;
		                }
	                }

	                if (neigbour == null || (!enableOnOccupied && containsObject)) {
		                continue;
	                }

	                
	                // Tiles below ground level can be entered only by a swimmer.
	                if (neigbour.tileLevel < 0 && isSwimmer == false) {
		                continue;
	                }

	                if  (neigbour.TileCharacteristics.passable == false || neigbour.TileCharacteristics.disabled == true) {
		                continue;
	                }

	                if (!isConnected) {
		                continue;
	                }
	                
	                // Zone of control is true when any neighbour of the target node holds an enemy
	                // unit on origin's level, with the same airborne AIUnit exemption as the stop
	                // check.
	                var zoc = neigbour.Neighbours.ToList().Any(N =>
	                {
		                if (N != null && N != origin && N.tileLevel == origin.tileLevel && N.GetActiveObject() != null &&
		                    N.GetActiveObject() as IUnit != null && N.GetActiveObject().IsEnemyTo(origin.GetActiveObject()))
		                {
			                var aiUnit = origin.GetActiveObject() as AIUnit;
			                if (aiUnit == null || (aiUnit != null && !aiUnit.InAir))
			                {
				                return true;
			                }
		                }

		                return false;
	                });
	                // Example: a diagonal step (odd i) into enemy reach, leaving a burning tile,
	                // adds 0.001 + 0.1 + 0.2 = 0.301 on top of the transition cost.
	                var deltaCost = ExtraCost(i) + (zoc ? ZOC_ADDITIONAL_COST : 0) +
	                                (node.TileCharacteristics.onFire ? FIRE_COST : 0);
	                var alt = distance[node] + GetStepCost(node, neigbour) + deltaCost;
	                
	                // Only a strictly cheaper route replaces the recorded predecessor.
	                if (alt < distance[neigbour]) {
		                distance[neigbour] = alt;
		                cameFrom[neigbour] = node;
	                }
               }
            }
     
     
            // Reached only if goal is never dequeued, for instance when it isn't one of this
            // grid's nodes.
            return null;
        }
        
        /// <summary>
        /// Odd direction indices are the four diagonals. The 0.001 surcharge makes a straight route
        /// win a tie against an otherwise equal diagonal route.
        /// </summary>
        private static float ExtraCost(int i) {
            float cost = 0.0f;
            if (i % 2 == 1) {
                cost = 0.001f;
            }

            return cost;
        }

        /// <summary>
        /// Base cost of one step, taken from the tile types at both ends.
        /// </summary>
        private float GetStepCost(Node current, Node next) {
	        return TileTypeUtil.GetTransitionCost(current.tileType, next.tileType);
        }

        /// <summary>
        /// Form the path from origin to goal
        /// </summary>
        /// <param name="cameFrom">Dictionary from which each node we came</param>
        /// <param name="current">Starting node in the path</param>
        /// <returns>Ordered list of nodes from origin to goal, or null if current has no predecessor</returns>
        private List<Node> ReconstructPath(IReadOnlyDictionary<Node, Node> cameFrom, Node current)
        {
            var path = new List<Node> {current};

            // A node without a predecessor was never stepped into, so null is returned instead of
            // a one-node path.
            if (cameFrom[current] == null) {
                return null;
            }
            
            // Tracing back from current to origin, build a path sequence
            while (cameFrom[current] != null) {
                current = cameFrom[current];
                path.Add(current);
            }

            // Nodes were collected goal first, so reversing gives the order from origin to goal.
            path.Reverse();
            
            return path;
        }

		#region Reachables

		/// <summary>
		/// Uses given function to find all the reachable positions on the grid
		/// </summary>
		/// <param name="searchAlgorithm">A function that gets the positions reachable from origin</param>
		/// <param name="origin">Starting position</param>
		/// <param name="maxDistance">Max distance from the origin, can be anything if the search algorithm used is top-down</param>
		/// <returns>A list of all reachable node from the origin</returns>
		public List<Node> GetReachableNodes(
			Func<Node, int, IGrid, List<Node>> searchAlgorithm, Node origin, int maxDistance, IGrid grid) {
			// Passes the grid argument through rather than this instance; the search function
			// decides which nodes are returned.
			return searchAlgorithm(origin, maxDistance, grid);
		}

		#endregion

		/// <summary>
		/// Compares every node by GeometryUtils.HorizontalDistance and keeps the first one on ties.
		/// </summary>
		public Node GetClosestNodeOnGrid(Vector3 worldPos) {
			var distance = float.PositiveInfinity;
			
			Node closestNode = nodes[0];
			for (int i = 0; i < nodes.Length; i++) {
				var nodeDistance = GeometryUtils.HorizontalDistance(nodes[i].WorldPosition, worldPos);

				if (nodeDistance < distance) {
					distance = nodeDistance;
					closestNode = nodes[i];
				}
				
			}

			return closestNode;
		}
        
		public Node GetClosestGroundFreeNodeOnGrid(Vector3 worldPos) {
			var distance = float.PositiveInfinity;
			
			Node closestNode = nodes[0];
			for (int i = 0; i < nodes.Length; i++) {
				var node = nodes[i];
				
				// Only level-0 nodes with no active object qualify. If none do, nodes[0] is
				// returned whatever its state.
				if (node.tileLevel == 0 && node.GetActiveObject() == null) {
					var nodeDistance = GeometryUtils.HorizontalDistance(node.WorldPosition, worldPos);
					if (nodeDistance < distance) {
						distance = nodeDistance;
						closestNode = node;
					}
				}
			}

			return closestNode;
		}

		/// <summary>
		/// Runs the same search as GetPath, but it never stops at nodes near enemies or at level
		/// changes, and it counts zone of control even for airborne AI movers. It also adds
		/// LEVEL_CHANGE_COST whenever the entered node's level differs from origin's. Occupancy,
		/// water, passability and two-way link checks still apply.
		/// </summary>
		public List<Node> GetPathIgnoringObstales(Node origin, Node goal, int maxDistance = -1, bool ignoreStoppingTransitions = false, bool enableOnOccupied = false)
        {
	        var unVisited = new List<Node>();
            var cameFrom = new Dictionary<Node, Node>();
            var distance = new Dictionary<Node, float>();

            var unitTrait = (origin.GetActiveObject() as IUnit)?.GetTraitByType<Swimmer>();
            var isSwimmer = unitTrait != null;
            
            foreach (var node in nodes) {
                distance[node] = float.PositiveInfinity;
                cameFrom[node] = null;
                unVisited.Add(node);
            }

            distance[origin] = 0;

            while (unVisited.Count > 0) {

	            var node = unVisited[0];

	            for (var i = 1; i < unVisited.Count; ++i) {
		            var currentBest = unVisited[i];
		            if (distance[currentBest] < distance[node]) {
			            node = currentBest;
		            }
	            }

                unVisited.Remove(node);
                
                if (goal == node) {
	                
                    if (maxDistance >= 0 && Mathf.RoundToInt(distance[node]) > maxDistance) {
                        return null;
                    }
                    
                    var reconstructedPath = ReconstructPath(cameFrom, node);
                    return reconstructedPath;
                }
                
                for (var i = 0; i < node.Neighbours.Length; i++)
                {
	                var neigbour = node.Neighbours[i];
	                var isConnected = neigbour != null && neigbour.Neighbours.Contains(node);
	                
	                var containsObject = false; 
	                if (neigbour?.GetActiveObject() != null) {
		                var activate = neigbour.GetActiveObject() as IActivate;
		                if (activate != null) {
			                if (!activate.CanShareSpace) {
				                containsObject = true;
			                }
		                }
		                else {
			                containsObject = true;
		                }
	                }

	                if (neigbour == null || (!enableOnOccupied && containsObject)) {
		                continue;
	                }

	                
	                if (neigbour.tileLevel < 0 && isSwimmer == false) {
		                continue;
	                }

	                if  (neigbour.TileCharacteristics.passable == false || neigbour.TileCharacteristics.disabled == true) {
		                continue;
	                }

	                if (!isConnected) {
		                continue;
	                }
	                
	                var zoc = neigbour.Neighbours.ToList().Any(N =>
	                {
		                if (N != null && N != origin && N.tileLevel == origin.tileLevel && N.GetActiveObject() != null &&
		                    N.GetActiveObject() as IUnit != null && N.GetActiveObject().IsEnemyTo(origin.GetActiveObject()))
		                {
			                return true;
		                }

		                return false;
	                });
	                
	                // Example: a straight step from a level-0 origin onto a level-1 tile beside an
	                // enemy adds 0.1 + 0.5 = 0.6 over the transition cost. Because the level is
	                // compared against origin, every later step on level 1 pays the 0.5 again.
	                var deltaCost = ExtraCost(i) + (zoc ? ZOC_ADDITIONAL_COST : 0) + (neigbour.tileLevel != origin.tileLevel ? LEVEL_CHANGE_COST : 0) +
	                                (node.TileCharacteristics.onFire ? FIRE_COST : 0);
	                var alt = distance[node] + GetStepCost(node, neigbour) + deltaCost;
	                
	                if (alt < distance[neigbour]) {
		                distance[neigbour] = alt;
		                cameFrom[neigbour] = node;
	                }
               }
            }
     
     
            return null;
        }
        
        // Define a node and its reach cost from a previous node
        public class NodeReachCost {
            /// <summary>
            /// A fixed node paired with a cost that callers may update.
            /// </summary>
            public readonly Node node;
            public float cost;

            public NodeReachCost(Node node, float cost) {
                this.node = node;
                this.cost = cost;
            }
        }
	}
}
