/*
 * Computes sets of grid nodes for battle actions: movement ranges, straight rays, line-of-sight
 * areas, ring searches for units or named nodes, and the cells along a line. GetReachableNodes
 * maps a GridSearchType to one of these searches, and each of them shares the (origin,
 * maxDistance, grid) signature so callers can swap them freely. The walking and flying searches
 * expand front by front over Node.Neighbours, summing TileTypeUtil transition costs. The sight and
 * jump searches scan a square of grid coordinates and filter it with the integer line walk in
 * IsVisible. No state is kept between calls and each search builds fresh lists, but GetNodesByName
 * removes matched entries from the names list it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Library.Utils;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Grid
{
    public static class GridSearches
    {
        /// <summary>
        /// Returns the search as a delegate with the shared (origin, maxDistance, grid) signature
        /// so callers can run any search type the same way. Teleport and Push map to wrappers
        /// around GetReachableBasic, and AllTilesWithCharacters maps to a ring search capped at 100
        /// steps.
        /// </summary>
        public static Func<Node, int, IGrid, List<Node>> GetReachableNodes(GridSearchType searchType)
        {
            switch (searchType)
            {
                case GridSearchType.BasicWalking:
                    return GetReachableBasic;
                case GridSearchType.Directional:
                    return GetReachableDirectional;
                case GridSearchType.SightReachable:
                    return GetReachableSight;
                case GridSearchType.BasicJump:
                    return GetJumpBasic;
                case GridSearchType.Teleport:
                    return GetTeleport;
                case GridSearchType.Push:
                    return GetPush;
                case GridSearchType.LosVisible:
                    return GetLosVisible;
                case GridSearchType.SightReachableElevated:
                    return GetReachableSightOnElevated;
                case GridSearchType.AllTilesWithCharacters:
                    return GetAllCharactersInGrid;
                case GridSearchType.Flying:
                    return GetReachableFly;
                case GridSearchType.AllCharactersInRangeFromAir:
                    return GetAllCharactersInRange;
                case GridSearchType.AllNodes:
                    return GetAllNodes;
                case GridSearchType.LosVisibleIncluding:
                    return GetLosVisibleIncludingCover;

                // Any GridSearchType not listed above falls back to ground movement rather than
                // throwing.
                default:
                    return GetReachableBasic;
            }
        }
        /// <summary>
        /// Ignores origin and maxDistance and returns every node of the grid in a new list.
        /// </summary>
        private static List<Node> GetAllNodes(Node origin, int maxDistance, IGrid grid)
        {
            return grid.GetAllNodes().ToList();
        }

        /// <summary>
        /// Computes ground movement range. Costs come from TileTypeUtil.GetTransitionCost summed
        /// along the path and are expanded one front per round; a node is kept if some path to it
        /// costs at most maxDistance. A step that ends movement (a level change, or, for a unit
        /// without Athletic, a tile next to an enemy) is stored with infinite cost, so the node is
        /// listed but never expanded further. Returns nodes only, with origin first.
        /// </summary>
        public static List<Node> GetReachableBasic(Node origin, int maxDistance, IGrid grid)
        {
            // Only the unit standing on origin is checked; when origin holds no unit this is false
            // and negative-level tiles are excluded.
            bool SwimmerTrait = (origin.GetActiveObject() as IUnit)?.GetTraitByType<Swimmer>() != null;

            // Holds the best-known cost per node, found by linear lookups. The origin entry at
            // cost 0 keeps origin in the output.
            List<Grid.NodeReachCost> reachable = new List<Grid.NodeReachCost>
            {
                new Grid.NodeReachCost(origin, 0)
            };

            List<Grid.NodeReachCost> newFront = new List<Grid.NodeReachCost>();

            // Inicializa o front com os vizinhos imediatos da origem
            for (int i = 0; i < origin.Neighbours.Length; i++)
            {
                Node neighbor = origin.Neighbours[i];

                if (neighbor == null) continue;
                if (!neighbor.IsAvailable()) continue;
                // The origin is checked as well, so a unit on an impassable tile gets no first
                // ring at all.
                if (!origin.TileCharacteristics.passable) continue;
                if (!neighbor.TileCharacteristics.passable) continue;
                // Tiles with a negative tileLevel are usable only by a Swimmer, whether the unit
                // starts on one or steps onto one.
                if ((int)origin.tileLevel < 0 && SwimmerTrait == false) continue;
                if ((int)neighbor.tileLevel < 0 && SwimmerTrait == false) continue;

                // Parsed as (no Athletic && enemy beside neighbor) || level change, so a change of
                // tileLevel always ends movement, even for an Athletic unit. The enemy test looks
                // at the neighbor's own neighbours, other than origin, that are on origin's level
                // and hold an IUnit that IsEnemyTo the origin object.
                var isStoppingStep = (origin.GetActiveObject() as IUnit)?.GetTraitByType<Athletic>() == null && neighbor.Neighbours.ToList()
                            .Any(N => N != null && N != origin && N.tileLevel == origin.tileLevel && 
                                N.GetActiveObject() != null && N.GetActiveObject() is IUnit && N.GetActiveObject().IsEnemyTo(origin.GetActiveObject()))
                            || origin.tileLevel != neighbor.tileLevel;

                var transitionCost = TileTypeUtil.GetTransitionCost(origin.tileType, neighbor.tileType);

                // Always add to newFront for expansion, even if beyond maxDistance
                newFront.Add(new Grid.NodeReachCost(neighbor, isStoppingStep ? float.PositiveInfinity : transitionCost));

                // Only add to reachable if within maxDistance
                if (transitionCost <= maxDistance)
                {
                    // The range test uses the raw transition cost, so a stopping step within range
                    // is listed even though its stored cost is infinite. Its infinite entry in
                    // newFront is then skipped by the maxDistance check and never expanded.
                    reachable.Add(new Grid.NodeReachCost(neighbor, isStoppingStep ? float.PositiveInfinity : transitionCost));
                }
            }

            // Expande enquanto houver novos nós na fronteira
            while (newFront.Count > 0)
            {
                // Collects the next round's front; newFront is replaced by it after each pass.
                List<Grid.NodeReachCost> tempFront = new List<Grid.NodeReachCost>();
                for (int index = 0; index < newFront.Count; index++)
                {
                    var procurado = newFront[index];

                    // Only expand nodes that are within maxDistance
                    if (procurado.cost > maxDistance) continue;

                    // Repeats the terrain filters for entries that came from expansion, since
                    // tempFront only checks cost and the stopping flag.
                    if ((int)procurado.node.tileLevel < 0 && SwimmerTrait == false) continue;
                    if (!procurado.node.TileCharacteristics.passable) continue;

                    // Atualiza o custo se já existir
                    var existingReachable = reachable.Find(p => p.node == procurado.node);
                    // A non-stopping node becomes reachable when it is processed from the front,
                    // not when it is first seen as a neighbour; a lower cost found later
                    // overwrites the stored one.
                    if (existingReachable == null)
                    {
                        reachable.Add(procurado);
                    }
                    else if (existingReachable.cost > procurado.cost)
                    {
                        existingReachable.cost = procurado.cost;
                    }

                    for (int i = 0; i < procurado.node.Neighbours.Length; i++)
                    {
                        Node connectedNode = procurado.node.Neighbours[i];

                        if (connectedNode == null) continue;
                        if (!connectedNode.IsAvailable()) continue;

                        // Same rule as for the first ring, but the enemy test still uses origin's
                        // tileLevel and excludes origin, not procurado. The level-change part
                        // compares procurado with connectedNode.
                        var isStoppingStep = (origin.GetActiveObject() as IUnit)?.GetTraitByType<Athletic>() == null && connectedNode.Neighbours.ToList()
                            .Any(N => N != null && N != origin && N.tileLevel == origin.tileLevel &&
                                N.GetActiveObject() != null && N.GetActiveObject() is IUnit && N.GetActiveObject().IsEnemyTo(origin.GetActiveObject()))
                            || procurado.node.tileLevel != connectedNode.tileLevel;

                        // Path cost to connectedNode through procurado. Example: if procurado has
                        // cost 1 and the transition costs 1, n is 2.
                        float n = procurado.cost + TileTypeUtil.GetTransitionCost(procurado.node.tileType, connectedNode.tileType);

                        Grid.NodeReachCost existing = reachable.Find(p => p.node == connectedNode);
                        if (existing != null)
                        {
                            if (existing.cost > n) existing.cost = n;
                        }
                        else if (connectedNode.TileCharacteristics.passable && n <= maxDistance && isStoppingStep == true &&
                            ((int)connectedNode.tileLevel >= 0 || SwimmerTrait == true))
                        {
                            // A stopping step that is new, passable, within range and allowed for
                            // swimmers is listed with infinite cost. With maxDistance 3, a level
                            // change reached at n 2 is added here but never queued, so movement
                            // can end there but not continue.
                            reachable.Add(new Grid.NodeReachCost(connectedNode, float.PositiveInfinity));
                        }

                        // Verifica se já foi visitado com um custo menor
                        Grid.NodeReachCost inFront = newFront.Find(p => p.node == connectedNode);
                        // Lowers a queued entry of the current round only for a non-stopping step;
                        // stopping steps never make a front node cheaper.
                        if (inFront != null && inFront.cost > n && !isStoppingStep)
                        {
                            inFront.cost = n;
                        }

                        // Verifica se já estava na fronteira de etapas anteriores
                        Grid.NodeReachCost inFrontBefore = tempFront.Find(p => p.node == connectedNode);
                        if (inFrontBefore == null)
                        {
                            // New nodes join the next front only when within range and not
                            // stopping, which is what bounds the expansion.
                            if (n <= maxDistance && isStoppingStep == false)
                                tempFront.Add(new Grid.NodeReachCost(connectedNode, n));
                        }
                        else
                        {
                            // An entry that is already queued takes the cheaper cost, or infinity
                            // if the cheaper arrival is a stopping step, which keeps it from
                            // expanding.
                            if (inFrontBefore.cost > n) inFrontBefore.cost = isStoppingStep ? float.PositiveInfinity : n;
                        }
                    }
                }
                // The loop ends when a round queues nothing; with positive transition costs, each
                // round's costs grow until every candidate exceeds maxDistance. Nodes may be
                // queued again in later rounds, since tempFront is not checked against reachable.
                newFront = tempFront;
            }

            // Costs are dropped, and nodes come out in the order they were first added.
            List<Node> outputReachable = new List<Node>();

            for (int i = 0; i < reachable.Count; i++)
            {
                outputReachable.Add(reachable[i].node);
            }
            return outputReachable;
        }

        /// <summary>
        /// Walks straight rays from origin, one per neighbour slot, adding up to maxDistance nodes
        /// on each and stopping at a null neighbour. No terrain, availability or level filter
        /// applies, origin is not included, and maxDistance 0 gives an empty list.
        /// </summary>
        public static List<Node> GetReachableDirectional(Node origin, int maxDistance, IGrid grid)
        {
            var reachables = new List<Node>();

            for (var dir = 0; dir < origin.Neighbours.Length; dir++)
            {
                Node reachable = origin.Neighbours[dir];
                for (int currentDistance = 0; currentDistance < maxDistance; currentDistance++)
                {
                    if (reachable == null) break;
                    reachables.Add(reachable);
                    // Relies on index dir meaning the same direction in every node's Neighbours
                    // array, so repeated steps stay on a straight line.
                    reachable = reachable.Neighbours[dir];
                }
            }
            return reachables;
        }

        /// <summary>
        /// Same front expansion as GetReachableBasic, but without level, swimmer or stopping rules:
        /// only null, unavailable and impassable tiles are excluded, and costs still come from
        /// TileTypeUtil.
        /// </summary>
        public static List<Node> GetReachableFly(Node origin, int maxDistance, IGrid grid)
        {
            List<Grid.NodeReachCost> reachable = new List<Grid.NodeReachCost>
            {
                new Grid.NodeReachCost(origin, 0)
            };

            List<Grid.NodeReachCost> newFront = new List<Grid.NodeReachCost>();

            // Inicializa o front com os vizinhos imediatos da origem
            for (int i = 0; i < origin.Neighbours.Length; i++)
            {
                Node neighbor = origin.Neighbours[i];

                if (neighbor == null) continue;
                if (!neighbor.IsAvailable()) continue;
                // An impassable origin yields no first ring, so only the origin is returned.
                if (!origin.TileCharacteristics.passable) continue;
                if (!neighbor.TileCharacteristics.passable) continue;

                var transitionCost = TileTypeUtil.GetTransitionCost(origin.tileType, neighbor.tileType);

                // Always add to newFront for expansion, even if beyond maxDistance
                newFront.Add(new Grid.NodeReachCost(neighbor, transitionCost));

                // Only add to reachable if within maxDistance
                if (transitionCost <= maxDistance)
                {
                    reachable.Add(new Grid.NodeReachCost(neighbor, transitionCost));
                }
            }

            // Expande enquanto houver novos nós na fronteira
            while (newFront.Count > 0)
            {
                List<Grid.NodeReachCost> tempFront = new List<Grid.NodeReachCost>();
                for (int index = 0; index < newFront.Count; index++)
                {
                    var procurado = newFront[index];

                    // Only expand nodes that are within maxDistance
                    if (procurado.cost > maxDistance) continue;

                    // Allow passing through water and elevated terrain
                    if (!procurado.node.TileCharacteristics.passable) continue;

                    // Atualiza o custo se já existir
                    var existingReachable = reachable.Find(p => p.node == procurado.node);
                    if (existingReachable == null)
                    {
                        reachable.Add(procurado);
                    }
                    else if (existingReachable.cost > procurado.cost)
                    {
                        existingReachable.cost = procurado.cost;
                    }

                    for (int i = 0; i < procurado.node.Neighbours.Length; i++)
                    {
                        Node connectedNode = procurado.node.Neighbours[i];

                        if (connectedNode == null) continue;
                        if (!connectedNode.IsAvailable()) continue;

                        float n = procurado.cost + TileTypeUtil.GetTransitionCost(procurado.node.tileType, connectedNode.tileType);

                        // Unlike GetReachableBasic, unseen neighbours are not added here; they
                        // enter reachable only when taken from the next front.
                        Grid.NodeReachCost existing = reachable.Find(p => p.node == connectedNode);
                        if (existing != null)
                        {
                            if (existing.cost > n) existing.cost = n;
                        }

                        // Verifica se já foi visitado com um custo menor
                        Grid.NodeReachCost inFront = newFront.Find(p => p.node == connectedNode);
                        if (inFront != null && inFront.cost > n)
                        {
                            inFront.cost = n;
                        }

                        // Verifica se já estava na fronteira de etapas anteriores
                        Grid.NodeReachCost inFrontBefore = tempFront.Find(p => p.node == connectedNode);
                        if (inFrontBefore == null)
                        {
                            if (n <= maxDistance)
                                tempFront.Add(new Grid.NodeReachCost(connectedNode, n));
                        }
                        else
                        {
                            if (inFrontBefore.cost > n) inFrontBefore.cost = n;
                        }
                    }
                }
                newFront = tempFront;
            }

            List<Node> outputReachable = new List<Node>();

            for (int i = 0; i < reachable.Count; i++)
            {
                outputReachable.Add(reachable[i].node);
            }
            return outputReachable;
        }

        /// <summary>
        /// Jump targets are the line-of-sight area, filtered to tiles no higher than origin that
        /// are available and passable. The list GetLosVisible built is changed in place and
        /// returned.
        /// </summary>
        public static List<Node> GetJumpBasic(Node origin, int maxDistance, IGrid grid)
        {
            var reachable = GetLosVisible(origin, maxDistance, grid);

            // Iterates from the end so removals do not shift items that have not been visited yet.
            for (int i = reachable.Count - 1; i >= 0; i--)
            {
                var tile = reachable[i];
                // Compares TileLevel enum values, so "higher" means a larger enum value.
                if (tile.tileLevel > origin.tileLevel || !tile.IsAvailable() || !tile.TileCharacteristics.passable)
                {
                    reachable.Remove(tile);
                }
            }
            return reachable;
        }

        /// <summary>
        /// Checks every cell of a square of side 2*maxDistance+1 around origin, clipped to the
        /// grid, and keeps those IsVisible accepts. Distance here is measured per axis, so the
        /// corners of the square count as in range.
        /// </summary>
        static List<Node> GetLosVisible(Node origin, int maxDistance, IGrid grid)
        {
            List<Node> outputReachable = new List<Node>();

            // Clamping keeps the scan inside the grid: origin.I 1, maxDistance 2 and Width 10 give
            // columns 0 to 3.
            int minI = Mathf.Clamp(origin.I - maxDistance, 0, grid.Width - 1);
            int maxI = Mathf.Clamp(origin.I + maxDistance, 0, grid.Width - 1);
            int minJ = Mathf.Clamp(origin.J - maxDistance, 0, grid.Lenght - 1);
            int maxJ = Mathf.Clamp(origin.J + maxDistance, 0, grid.Lenght - 1);

            for (int i = minI; i <= maxI; i++)
            {
                for (int j = minJ; j <= maxJ; j++)
                {
                    // The origin cell passes unless IsBlocking holds for it, because the walk
                    // starts on it.
                    if (IsVisible(origin.I, origin.J, i, j, grid))
                    {
                        outputReachable.Add(grid.GetNodeUnsafe(i, j));
                    }
                }
            }

            return outputReachable;
        }

        /// <summary>
        /// Same square scan as GetLosVisible, but a blocking tile is still returned when it is the
        /// destination itself. Blockers facing origin are therefore included, while cells behind
        /// them are not.
        /// </summary>
        static List<Node> GetLosVisibleIncludingCover(Node origin, int maxDistance, IGrid grid)
        {
            List<Node> outputReachable = new List<Node>();

            int minI = Mathf.Clamp(origin.I - maxDistance, 0, grid.Width - 1);
            int maxI = Mathf.Clamp(origin.I + maxDistance, 0, grid.Width - 1);
            int minJ = Mathf.Clamp(origin.J - maxDistance, 0, grid.Lenght - 1);
            int maxJ = Mathf.Clamp(origin.J + maxDistance, 0, grid.Lenght - 1);

            for (int i = minI; i <= maxI; i++)
            {
                for (int j = minJ; j <= maxJ; j++)
                {
                    if (IsVisible(origin.I, origin.J, i, j, grid, true))
                    {
                        outputReachable.Add(grid.GetNodeUnsafe(i, j));
                    }
                }
            }

            return outputReachable;
        }

        /// <summary>
        /// Walks the cells of a straight line from (i, j) to the destination using integer error
        /// steps, and fails on the first blocking cell. It then applies an elevation rule when the
        /// two ends sit on different tileLevels. Both endpoints are part of the walk, so a blocking
        /// origin or destination also fails unless shouldIncludeLast exempts the destination.
        /// </summary>
        static bool IsVisible(int i, int j, int destinationI, int destinationJ, IGrid grid, bool shouldIncludeLast = false)
        {
            var originElevation = grid.GetNodeUnsafe(i, j).tileLevel;
            var destinationElevation = grid.GetNodeUnsafe(destinationI, destinationJ).tileLevel;

            int auxCompI = destinationI - i;
            int auxCompJ = destinationJ - j;

            int sinalX = Math.Sign(auxCompI);
            int sinalY = Math.Sign(auxCompJ);

            int auxI = Math.Sign(auxCompI);
            int auxJ = 0;

            int maxCompI = Math.Abs(auxCompI);
            int minCompJ = Math.Abs(auxCompJ);

            // The longer axis drives the loop. Ties make J the major axis, so an exact diagonal
            // takes a diagonal step every time.
            if (maxCompI <= minCompJ)
            {
                maxCompI = Math.Abs(auxCompJ);
                minCompJ = Math.Abs(auxCompI);

                auxJ = Math.Sign(auxCompJ);
                auxI = 0;
            }
            // razao is the error term and starts at half the major length. Example from (0,0) to
            // (4,2): razao starts at 2, and the steps visit (0,0), (1,1), (2,1), (3,2), (4,2).
            int razao = maxCompI >> 1;

            int quantityOrigin = 0;
            int quantityDes = 0;

            // Runs maxCompI + 1 times, so the start and end cells are both visited; i and j hold
            // the current cell.
            for (int k = 0; k <= maxCompI; k++)
            {
                var node = grid.GetNodeUnsafe(i, j);

                if (i >= 0 && j >= 0 && i < grid.Width && j < grid.Lenght &&
                    IsBlocking(node))
                {
                    if (!shouldIncludeLast || i != destinationI || j != destinationJ)
                        return false;
                }

                // Counts how many visited cells share each endpoint's level. Both counts include
                // their own endpoint, so each is at least 1.
                if (node.tileLevel == originElevation) quantityOrigin++;
                if (node.tileLevel == destinationElevation) quantityDes++;

                razao += minCompJ;

                if (razao >= maxCompI)
                {
                    razao -= maxCompI;
                    i += sinalX;
                    j += sinalY;
                }
                else
                {
                    i += auxI;
                    j += auxJ;
                }
            }
            // For different levels, the result is true when origin is Elevated and quantityOrigin
            // <= quantityDes, or when destination is Elevated and quantityOrigin >= 2*quantityDes
            // - 1. Otherwise it is true only for a Sunken destination with quantityOrigin at most
            // quantityDes + 1. Example: an Elevated origin with 2 origin-level and 3
            // destination-level cells gives true; with 3 and 2 it gives true only if the
            // destination is Sunken.
            if (originElevation != destinationElevation)
            {
                if ((originElevation != TileLevel.Elevated || quantityOrigin > quantityDes) &&
                    (destinationElevation != TileLevel.Elevated || quantityOrigin < (2 * quantityDes) - 1))
                    return destinationElevation == TileLevel.Sunken &&
                        (quantityOrigin <= quantityDes + 1 || (quantityOrigin == quantityDes && quantityOrigin == 1));
            }

            return true;
        }

        /// <summary>
        /// A tile blocks sight when its characteristics set blockLos or its active object is one of
        /// the five listed prop types; other objects, HalfCover included, do not block.
        /// </summary>
        static bool IsBlocking(Node node)
        {
            if (node.TileCharacteristics.blockLos ||
                node.GetActiveObject() is ShelfProp ||
                node.GetActiveObject() is TeslaCoilProp ||
                node.GetActiveObject() is CarProp ||
                node.GetActiveObject() is GeneratorProp ||
                node.GetActiveObject() is GeneratorChildProp)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a separate list with exactly the nodes of GetReachableBasic, so teleport range
        /// follows the same terrain, swimmer and stopping rules as walking.
        /// </summary>
        public static List<Node> GetTeleport(Node origin, int maxDistance, IGrid grid)
        {
            List<Node> reachable = GetReachableBasic(origin, maxDistance, grid);

            List<Node> outputReachable = new List<Node>();
            for (int i = 0; i < reachable.Count; i++)
            {
                outputReachable.Add(reachable[i]);
            }
            return outputReachable;
        }

        /// <summary>
        /// Same copy of GetReachableBasic as GetTeleport; the unit on the origin node decides how
        /// Swimmer and Athletic are handled.
        /// </summary>
        public static List<Node> GetPush(Node origin, int maxDistance, IGrid grid)
        {
            List<Node> reachable = GetReachableBasic(origin, maxDistance, grid);

            List<Node> outputReachable = new List<Node>();
            for (int i = 0; i < reachable.Count; i++)
            {
                outputReachable.Add(reachable[i]);
            }
            return outputReachable;
        }

        /// <summary>
        /// Collects every node within maxDistance neighbour steps of origin, ring by ring, with no
        /// terrain, availability or line-of-sight check. Ring 1 is origin's non-null neighbours;
        /// each pass lists the current ring and builds the next one from unseen neighbours.
        /// </summary>
        static List<Node> GetReachableSight(Node origin, int maxDistance, IGrid grid)
        {
            var outputReachable = new List<Node>();
            var reached = new List<Node>()
            {
                origin,
            };

            var front = new List<Node>();
            front.AddRange(origin.Neighbours);
            front.RemoveAll(n => n == null);

            // At most maxDistance rings are listed; maxDistance 0 leaves only origin.
            for (int dist = 0; front.Count > 0 && dist < maxDistance; dist++)
            {
                var newFront = new List<Node>();
                for (int frontTileIndex = 0; frontTileIndex < front.Count; frontTileIndex++)
                {
                    var frontTile = front[frontTileIndex];
                    for (int i = 0; i < frontTile.Neighbours.Length; i++)
                    {
                        Node neighbour = frontTile.Neighbours[i];
                        if (neighbour != null && !front.Contains(neighbour) 
                            && !newFront.Contains(neighbour)
                            && !reached.Contains(neighbour))
                        {
                            newFront.Add(neighbour);
                        }
                    }
                    outputReachable.Add(frontTile);
                }

                // reached holds every earlier ring plus origin, so no node is listed twice and
                // origin never enters a ring.
                reached.AddRange(front);
                front = newFront;
            }

            // Origin is never in a ring, so it is always appended last.
            if (!outputReachable.Contains(origin))
            {
                outputReachable.Add(origin);
            }
            return outputReachable;
        }

        /// <summary>
        /// Returns every node in the square of side 2*maxDistance+1 around origin, clipped to the
        /// grid, with no sight or terrain filter.
        /// </summary>
        static List<Node> GetReachableSightOnElevated(Node origin, int maxDistance, IGrid grid)
        {
            var minI = Math.Max(0, origin.I - maxDistance);
            var minJ = Math.Max(0, origin.J - maxDistance);
            // Upper bounds are exclusive: origin.I 0 with maxDistance 1 scans columns 0 and 1.
            var maxI = Math.Min(origin.I + maxDistance + 1, grid.Width);
            var maxJ = Math.Min(origin.J + maxDistance + 1, grid.Lenght);

            var outputReachable = new List<Node>();
            for (int i = minI; i < maxI; i++)
            {
                for (int j = minJ; j < maxJ; j++)
                {
                    outputReachable.Add(grid.GetNode(i, j));
                }
            }
            return outputReachable;
        }

        /// <summary>
        /// Same ring walk as GetReachableSight, but keeps only nodes whose active object is an
        /// IUnit; origin is appended last when it holds one.
        /// </summary>
        static List<Node> GetAllCharactersInRange(Node origin, int maxDistance, IGrid grid)
        {
            var outputReachable = new List<Node>();
            var reached = new List<Node>()
            {
                origin,
            };

            var front = new List<Node>();
            front.AddRange(origin.Neighbours);
            front.RemoveAll(n => n == null);

            for (int dist = 0; front.Count > 0 && dist < maxDistance; dist++)
            {
                var newFront = new List<Node>();
                for (int i = 0; i < front.Count; i++)
                {
                    Node node = front[i];
                    for (int j = 0; j < node.Neighbours.Length; j++)
                    {
                        Node neighbour = node.Neighbours[j];
                        if (neighbour != null && !front.Contains(neighbour)
                            && !newFront.Contains(neighbour)
                            && !reached.Contains(neighbour))
                        {
                            newFront.Add(neighbour);
                        }
                    }

                    if (node.GetActiveObject() is IUnit)
                    {
                        outputReachable.Add(node);
                    }
                }
                reached.AddRange(front);
                front = newFront;
            }

            if (!outputReachable.Contains(origin) && origin.GetActiveObject() is IUnit)
            {
                outputReachable.Add(origin);
            }
            return outputReachable;
        }
        /// <summary>
        /// Ignores maxDistance and searches 100 rings, which covers every node within 100 neighbour
        /// steps of origin.
        /// </summary>
        static List<Node> GetAllCharactersInGrid(Node origin, int maxDistance, IGrid grid)
        {
            return GetAllCharactersInRange(origin, 100, grid);
        }
        /// <summary>
        /// Looks only at target's neighbours and returns the first one, in neighbour order, that
        /// holds a HalfCover and for which GeometryUtils.LineIntersectsRectHorizontal accepts the
        /// origin-to-target world segment against a 1.5 by 1.5 size at that neighbour. Returns null
        /// when target is null or no neighbour qualifies.
        /// </summary>
        public static Node GetHalfCoverNodeOnPath(Node origin, Node target, IGrid grid)
        {
            if (target == null) return null;
            for (int i = 0; i < target.Neighbours.Length; i++)
            {
                var neigh = target.Neighbours[i];

                if (neigh?.GetActiveObject() is HalfCover && GeometryUtils.LineIntersectsRectHorizontal(origin.WorldPosition, target.WorldPosition, neigh.WorldPosition, 1.5f, 1.5f))

                {
                    return neigh;
                }
            }
            return null;
        }

        /// <summary>
        /// Same integer line walk as IsVisible, returning every cell from start to destination
        /// inclusive in walk order, with no blocking or elevation test.
        /// </summary>
        private static List<Node> GetLineNodes(int i, int j, int destinationI, int destinationJ, IGrid grid)
        {
            List<Node> reachable = new List<Node>();

            int auxCompI = destinationI - i;
            int auxCompJ = destinationJ - j;

            int sinalX = Math.Sign(auxCompI);
            int sinalY = Math.Sign(auxCompJ);

            int auxI = Math.Sign(auxCompI);
            int auxJ = 0;

            int maxCompI = Math.Abs(auxCompI);
            int minCompJ = Math.Abs(auxCompJ);

            if (maxCompI <= minCompJ)
            {
                maxCompI = Math.Abs(auxCompJ);
                minCompJ = Math.Abs(auxCompI);

                auxJ = Math.Sign(auxCompJ);
                auxI = 0;
            }
            int razao = maxCompI >> 1;

            for (int k = 0; k <= maxCompI; k++)
            {
                reachable.Add(grid.GetNodeUnsafe(i, j));

                razao += minCompJ;

                if (razao >= maxCompI)
                {
                    razao -= maxCompI;
                    i += sinalX;
                    j += sinalY;
                }
                else
                {
                    i += auxI;
                    j += auxJ;
                }
            }

            return reachable;
        }

        public static List<Node> GetNodesOnLine(Node origin, Node target, IGrid grid, bool withoutTarget = true)
        {
            var lineNodes = GetLineNodes(origin.I, origin.J, target.I, target.J, grid);
            // Remove deletes the first match, and origin is the first cell, so it is dropped. When
            // origin equals target the result is empty either way.
            lineNodes.Remove(origin);
            if (withoutTarget) lineNodes.Remove(target);
            return lineNodes;
        }

        /// <summary>
        /// Searches rings outward from origin for nodes whose name is in names, up to 100 rings,
        /// and returns them in ring order. Each match removes one occurrence of its name from the
        /// caller's list, so the list is consumed, the nearest node per name wins, and a name
        /// listed twice can match two nodes. Origin itself is never checked.
        /// </summary>
        public static List<Node> GetNodesByName(Node origin, List<string> names)
        {
            var output = new List<Node>();
            var reached = new List<Node>()
            {
                origin,
            };

            var front = new List<Node>();
            front.AddRange(origin.Neighbours);
            front.RemoveAll(n => n == null);

            // Stops early once every name has been matched.
            for (int dist = 0; front.Count > 0 && dist < 100 && names.Count > 0; dist++)
            {
                var newFront = new List<Node>();
                for (int i = 0; i < front.Count; i++)
                {
                    Node node = front[i];
                    for (int j = 0; j < node.Neighbours.Length; j++)
                    {
                        Node neighbour = node.Neighbours[j];
                        if (neighbour != null && !front.Contains(neighbour)
                            && !newFront.Contains(neighbour)
                            && !reached.Contains(neighbour))
                        {
                            newFront.Add(neighbour);
                        }
                    }

                    if (names.Contains(node.name))
                    {
                        names.Remove(node.name);
                        output.Add(node);
                    }
                }
                reached.AddRange(front);
                front = newFront;
            }
            return output;
        }
    }
}
