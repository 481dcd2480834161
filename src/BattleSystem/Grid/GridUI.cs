/*
 * Drives the per-tile highlighting of the battle grid for the current player's unit: path lines,
 * movement and attack ranges, prop effect areas, enemy markers and which occupants can be
 * targeted. UpdateVisuals only raises a flag, and LateUpdate does the rebuild once, so several
 * requests in one frame collapse into one; MarkFinalNode and CancelUpdateVisuals drop a pending
 * request. SetCurrentPlayer has to be called first, because DrawPath and the rebuild read the
 * player data without a null check. A rebuild clears all tiles, marks the range for the selected
 * action, then clears tiles outside line of sight and sets targetable flags. A hacked AI unit is
 * shown in place of the player's unit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Linq;

namespace VeldeFen.Highwater.BattleSystem.Grid
{
    public class GridUI : IGridUI
    {
        readonly IGrid grid;
        /// <summary>
        /// Stays null until SetCurrentPlayer is called.
        /// </summary>
        ITBPlayerUIData currentPlayerUIData;
        /// <summary>
        /// Deferred rebuild flag, consumed by LateUpdate.
        /// </summary>
        bool updateVisualsRequested;

        public GridUI(IGrid grid)
        {
            this.grid = grid;
        }

        /// <summary>
        /// Each tile's line runs from the side the path entered to the side it leaves, with sides
        /// given as indices 0-7 into Node.Neighbours.
        /// </summary>
        public void DrawPath(List<Node> path)
        {
            // Returns before clearing, so lines already drawn stay while the unit is not idle.
            if (currentPlayerUIData.GetCurrentUnit(0).GetCurrentState() != UnitTurnState.Idle)
                return;


            // Runs even for a null path, so passing null just erases the current path.
            ClearNodesVisualLines();

            if (path == null)
                return;

            // -1 means the first tile has no incoming side.
            int lastNodeDirection = -1;
            //path renderer
            for (int i = 0; i < path.Count - 1; i++)
            {
                int pathDirection = 0;
                Node node = path[i];
                Node nextNode = path[i + 1];

                // If nextNode is not a neighbour, pathDirection stays 0.
                for (int j = 0; j < node.Neighbours.Length; j++)
                {
                    if (node.Neighbours[j] == nextNode)
                    {
                        pathDirection = j;
                        break;
                    }
                }
                node.GridTile.SetLine(lastNodeDirection, pathDirection);

                // The next tile is entered from the opposite side: leaving by 1 gives (1 + 4) % 8
                // = 5.
                lastNodeDirection = (pathDirection + 4) % 8;

                #region linefill
                // For odd directions, the neighbours at the two adjacent indices get a fill piece,
                // flagged true and false. For 7 these are neighbours 6 and (7 + 1) % 8 = 0.
                // Missing neighbours are skipped.
                if (pathDirection % 2 == 1)
                {
                    node.Neighbours[pathDirection - 1]?.GridTile.SetLineFill(pathDirection, true);
                    node.Neighbours[(pathDirection + 1) % 8]?.GridTile.SetLineFill(pathDirection, false);
                }
                #endregion
            }

            //set last tile
            path[path.Count - 1].GridTile.SetLine(lastNodeDirection, -1);
            // The last tile gets only its entry line and the move marker. For a one-node path the
            // loop does not run, so it gets SetLine(-1, -1).
            path[path.Count - 1].GridTile.NodeToMove(true);

        }

        /// <summary>
        /// Also cancels a pending rebuild, so LateUpdate does not clear this marker.
        /// </summary>
        public void MarkFinalNode(List<Node> path)
        {
            updateVisualsRequested = false;
            path[path.Count - 1].GridTile.NodeToMove(true);
        }

        public void CancelUpdateVisuals()
        {
            updateVisualsRequested = false;
        }

        /// <summary>
        /// Clears every tile first. Units with the Athletic trait get no zone-of-control markers.
        /// For other owners, a tile next to an enemy is marked unless the owner is an AIUnit that
        /// is InAir. Non-AI owners give null != true, so they are marked.
        /// </summary>
        void MarkReachabelNodes(List<Node> nodes, IUnit owner)
        {
            bool ownerIsAthletic = owner.GetTraitByType<Athletic>() != null;

            ClearNodesVisual();
            foreach (Node node in nodes)
            {
                if (!ownerIsAthletic)
                {
                    if (node.HasEnemyInNeighbours(owner))
                    {
                        if ((owner as AIUnit)?.InAir != true)
                            node.GridTile.SetInZoneOfControll();
                    }
                }
                node.GridTile.SetActiveTile(Tile.HighlightState.MOVEMENT_REACHED, false);
            }
        }
        void MarkAttackableNodes(List<Node> nodes, IUnit owner)
        {
            owner.GetTraitByType<Athletic>();

            ClearNodesVisual();
            foreach (Node node in nodes)
            {
                node.GridTile.SetInAttackRange();
                node.GridTile.SetActiveTile(Tile.HighlightState.MOVEMENT_REACHED, false);
            }
        }

        /// <summary>
        /// Does not clear first, and passes IsLast so the end of the prop path can be drawn
        /// differently.
        /// </summary>
        void MarkPropNodes(List<TilePropsUi> nodes)
        {
            foreach (TilePropsUi node in nodes)
            {
                node.Node.GridTile.SetAsPropPath(Tile.HighlightState.MOVEMENT_REACHED, node.IsLast);
            }
        }

        /// <summary>
        /// Every listed node gets one of the two markers, so empty nodes and nodes holding
        /// non-enemies get the no-team marker.
        /// </summary>
        void MarkActorsNodes(List<Node> nodes, IUnit myUnit)
        {
            foreach (Node node in nodes)
            {
                bool nodeHasUnitAsTarget = node.GetActiveObject() is IUnit && node.GetActiveObject().IsEnemyTo(myUnit);
                if (nodeHasUnitAsTarget)
                    node.GridTile.SetEnemyNode();
                else
                    node.GridTile.SetNoTeamNode();
            }
        }

        /// <summary>
        /// Matches by reference, so passing null deselects every tile.
        /// </summary>
        public void SelectedNode(Node selectedNode)
        {
            Node[] allNodes = grid.GetAllNodes();
            foreach (Node node in allNodes)
            {
                node.GridTile.SetSelected(node == selectedNode);
            }
        }

        public void ClearNodesVisual()
        {
            Node[] allNodes = grid.GetAllNodes();
            foreach (Node node in allNodes)
            {
                node.GridTile.Clear();
            }
        }

        /// <summary>
        /// Resets path lines and move markers only; range highlights stay.
        /// </summary>
        public void ClearNodesVisualLines()
        {
            Node[] allNodes = grid.GetAllNodes();
            for (int i = 0; i < allNodes.Length; i++)
            {
                allNodes[i].GridTile.ClearLine();
                allNodes[i].GridTile.NodeToMove(false);
            }
        }

        public void LateUpdate()
        {
            if (updateVisualsRequested)
            {
                UpdateVisualsInternal();
                updateVisualsRequested = false;
            }
        }

        public void UpdateVisuals()
        {
            updateVisualsRequested = true;
        }

        void UpdateVisualsInternal()
        {
            ClearNodesVisual();


            TBPlayer.PlayerSelectedAction actionType = currentPlayerUIData.GetCurrentPlayerAction();
            bool useLOS = true;


            #region get all nodes in  range
            Unit currentUnit = GetUnitForVisuals();

            // A non-hacked AI unit shows only its target tile and then returns, skipping the
            // line-of-sight pass. Enemies are marked relative to the unit standing on that target.
            if (currentUnit is AIUnit && !currentUnit.IsHacked)
            {
                if (currentUnit.NodeTarget?.GridTile != null)
                {
                    currentUnit.NodeTarget.GridTile.NodeToMove(true);
                    if (currentUnit.NodeTarget.GetActiveObject() is IUnit unitOnAI)
                        MarkActorsNodes(grid.GetAllNodes().ToList(), unitOnAI);
                }
                return;
            }

            switch (actionType)
            {
                case TBPlayer.PlayerSelectedAction.Move:
                    {
                        // The search shape comes from the unit's movement search type and the
                        // radius from GetRange.
                        List<Node> nodesToShow = grid.GetReachableNodes(GridSearches.GetReachableNodes(currentUnit.GetMovementSearchType()), currentUnit.currentNode, currentUnit.GetRange(), grid);
                        MarkReachabelNodes(nodesToShow, currentUnit);
                        MarkActorsNodes(currentPlayerUIData.GetAllVisibleNodes(), currentUnit);
                        // An AllNodes search ignores sight, so tiles outside line of sight are not
                        // cleared.
                        useLOS = currentUnit.GetMovementSearchType() != GridSearchType.AllNodes;
                        break;
                    }
                case TBPlayer.PlayerSelectedAction.Attack:
                case TBPlayer.PlayerSelectedAction.InteractAction:
                    {
                        // A selected prop shows only its affected nodes, then returns before the
                        // line-of-sight pass, so targetable flags keep their previous values.
                        if (currentUnit.SelectedActivateProp != null)
                        {
                            MarkPropNodes(currentUnit.SelectedActivateProp.GetAffectedNode(currentUnit));
                            return;
                        }
                        else
                        {
                            AttackItemAction item = currentUnit.GetSelectedItemAction();

                            // With no selected item nothing is highlighted, but the line-of-sight
                            // pass still runs.
                            if (item != null)
                            {
                                useLOS = item.searchType != GridSearchType.AllNodes;
                                List<Node> nodesToShow = grid.GetReachableNodes(GridSearches.GetReachableNodes(item.searchType), currentUnit.currentNode, item.GetRange(), grid);
                                MarkAttackableNodes(nodesToShow, currentUnit);
                                MarkActorsNodes(currentPlayerUIData.GetAllVisibleNodes(), currentUnit);
                            }
                        }
                        break;
                    }
                // Other actions reach the line-of-sight pass with a cleared grid.
                default:
                    break;
            }

            #endregion

            SetUnitsEnableToTarget(useLOS, actionType);

        }

        /// <summary>
        /// Range per action: Move uses CurrentMove.Range, or 0 without a move. Attack and Interact
        /// use the item range, or 0. Any other action uses the item range, then the move range,
        /// then 0.
        /// </summary>
        void SetUnitsEnableToTarget(bool useLOS, TBPlayer.PlayerSelectedAction currentSelecedAction)
        {
            Unit currentUnit = GetUnitForVisuals();
            AttackItemAction attackItem = currentUnit.GetSelectedItemAction();
            int searchRange = currentSelecedAction switch
            {
                TBPlayer.PlayerSelectedAction.Move => currentUnit.CurrentMove?.Range ?? 0,
                TBPlayer.PlayerSelectedAction.Attack => attackItem != null ? attackItem.GetRange() : 0,
                TBPlayer.PlayerSelectedAction.InteractAction => attackItem != null ? attackItem.GetRange() : 0,
                _ => attackItem?.GetRange() ?? currentUnit.CurrentMove?.Range ?? 0,
            };

            List<Node> nodeVisibility = grid.GetReachableNodes(GridSearches.GetReachableNodes(GridSearchType.LosVisible), currentUnit.currentNode, searchRange, grid);

            Node[] allNodes = grid.GetAllNodes();
            for (int i = 0; i < allNodes.Length; i++)
            {
                Node node = allNodes[i];

                // When useLOS is true, highlights are removed from tiles outside the visible set.
                if (useLOS && !nodeVisibility.Contains(node))
                {
                    node.GridTile.Clear();
                }
                // Targetability is set for every occupant whatever useLOS is: true only if its
                // node is in the visible set.
                node.GetActiveObject()?.SetTargetable(nodeVisibility.Contains(node));
            }
        }

        /// <summary>
        /// Returns the current unit's HackedUnit when that is an AIUnit with IsHacked set.
        /// Otherwise it returns the current unit cast to Unit, which is null if the cast fails.
        /// </summary>
        Unit GetUnitForVisuals()
        {
            if (currentPlayerUIData.GetCurrentUnit(0) is Unit unit)
            {
                if (unit.HackedUnit is AIUnit ua)
                    if (ua.IsHacked)
                        return unit.HackedUnit;
            }
            return currentPlayerUIData.GetCurrentUnit(0) as Unit;
        }

        public void SetCurrentPlayer(ITBPlayerUIData player)
        {
            currentPlayerUIData = player;
        }

        /// <summary>
        /// A null node is ignored.
        /// </summary>
        public void SelectTarget(Node node)
        {
            node?.GridTile.NodeToMove(true);
        }

        /// <summary>
        /// Clears move markers on all tiles and resets each arrow mark to 0.
        /// </summary>
        public void ClearTargets()
        {
            Node[] allNodes = grid.GetAllNodes();
            for (int i = 0; i < allNodes.Length; i++)
            {
                allNodes[i].GridTile.NodeToMove(false);
                allNodes[i].GridTile.MarkTileArrow(0);
            }
        }
    }
}
