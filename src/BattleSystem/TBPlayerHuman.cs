/*
 * Turns the human player's grid input into battle commands for the selected unit, according to the
 * current selected action (none, move, attack or interact). Focusing a node previews it: a move
 * path, or a marked target with damage previews. Clicking the node that is already focused commits
 * the command through CommandOnNode, and clicking another unit may switch selection instead.
 * Target cycling keeps its position in targetIndex and restarts whenever the unit's current attack
 * changes. The player registers with the undo history at battle start, and its memento saves and
 * restores only the selected action.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.BattleSystem.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Animator = UnityEngine.Animator;

namespace VeldeFen.Highwater.BattleSystem
{
    public class TBPlayerHuman : TBPlayer, IHumanPlayer, IOriginator<IMemento>
    {
        /// <summary>
        /// Attack that targetIndex was last computed for; SelectTarget compares it with the current
        /// attack so cycling restarts when the attack changes.
        /// </summary>
        private AttackItemAction indexForAttack = null;

        public override void StartBattle()
        {
            // Registers this player with the undo history before the base start logic runs;
            // CreateMemento and SetupFromMemento below define what is saved and restored.
            UndoManager.AddToHistory(this);
            base.StartBattle();
        }

        /// <summary>
        /// An out-of-range selectedUnitIndex is reset to 0 as a side effect of reading, and
        /// units[0] is still indexed. If the roster unit has an active hacked unit, that hacked
        /// unit is returned in its place, so every use of selectedUnit acts on the replacement.
        /// </summary>
        private Unit selectedUnit
        {
            get
            {
                if (selectedUnitIndex >= units.Count || selectedUnitIndex < 0)
                    selectedUnitIndex = 0;

                var hack = units[selectedUnitIndex].HackedUnit;
                if (hack != null && hack.IsHacked)
                    return units[selectedUnitIndex].HackedUnit;

                return units[selectedUnitIndex];
            }
        }

        /// <summary>
        /// -1 means no target has been picked yet, so the first SelectTarget(1) lands on index 0.
        /// </summary>
        [NonSerialized] private int targetIndex = -1;
        /// <summary>
        /// Empty until OriginatorId is first called, then kept for the object's lifetime.
        /// </summary>
        private Guid _originatorId = Guid.Empty;
        public Node GetFocusNode => selectedNode;

        public void FocusNode(Node node)
        {
            if (currentSelectedAction == PlayerSelectedAction.Move)
            {
                selectedNode = node;

                var nodes = CalculatePath(node, out var isPathForbidden);
                // The != compares list references, not contents.
                if (!isPathForbidden && currentPlayerPath != nodes)
                {
                    currentPlayerPath = nodes;
                    gridUI.DrawPath(nodes);
                    HalfCoverIndicatorUpdate(node);
                }
                else
                {
                    gridUI.ClearNodesVisualLines();
                    currentPlayerPath = null;
                    HalfCoverIndicatorUpdate(null);
                }
            }
            else if (currentSelectedAction == PlayerSelectedAction.Attack ||
                     currentSelectedAction == PlayerSelectedAction.InteractAction)
            {
                // With no item action, both the search type and the range fall back to 0 (the
                // first GridSearchType value and zero range).
                var itemAction = selectedUnit.GetSelectedItemAction();
                int strSearch = (int) (itemAction?.searchType ?? 0);

                var nodes = grid.GetReachableNodes(GridSearches.GetReachableNodes((GridSearchType) strSearch),
                    selectedUnit.currentNode, itemAction?.GetRange() ?? 0, grid);

                var attack = selectedUnit.CurrentAttack;
                // Targeted attacks, and the case with no attack, mark the node when the action can
                // be used on it; MarkNodeForAttack then handles all visuals, hence the early
                // return.
                if (attack == null || !attack.WithoutTarget)
                {
                    if (selectedUnit.CanExecuteCurrentActionOnTarget(node))
                    {
                        MarkNodeForAttack(node, itemAction, nodes);
                        return;
                    }
                }

                // Otherwise the previous target indicator is cleared and the node only becomes the
                // focus.
                ResetTargetIndicator();

                selectedNode = node;
                gridUI.UpdateVisuals();
            }
        }

        public void ClearFocus()
        {
            selectedNode = null;
        }

        /// <summary>
        /// Steps through valid targets in the order GetReachableNodes returns them and wraps at
        /// both ends. With 3 valid nodes, index 2 plus direction 1 gives 3, which wraps to 0; index
        /// -1 plus direction -1 gives -2, which wraps to 2. Candidates come from a line-of-sight
        /// search, not from the item action's own search type as in FocusNode. If no node
        /// qualifies, null is returned and targetIndex is left unchanged.
        /// </summary>
        public Node SelectTarget(int direction)
        {
            if (selectedUnit.CurrentAttack == null)
            {
                targetIndex = -1;
                return null;
            }

            if (indexForAttack != selectedUnit.CurrentAttack)
                targetIndex = -1;

            if (currentSelectedAction == PlayerSelectedAction.Attack ||
                currentSelectedAction == PlayerSelectedAction.InteractAction)
            {
                var attack = selectedUnit.CurrentAttack;
                if (attack != null && !attack.WithoutTarget)
                {
                    var node = selectedUnit.currentNode;
                    var range = selectedUnit.CurrentAttack.GetRange();
                    var nodes = grid.GetReachableNodes(
                        GridSearches.GetReachableNodes(GridSearchType.LosVisible),
                        node, range, grid);

                    // Iterates backwards so removing an entry does not shift the entries still to
                    // be visited.
                    for (var i = nodes.Count - 1; i >= 0; i--)
                    {
                        var n = nodes[i];
                        if (!selectedUnit.CurrentAttack.CanExecuteOnTarget(selectedUnit, n))
                            nodes.Remove(n);
                    }

                    if (nodes.Count == 0)
                        return null;

                    targetIndex += direction;
                    if (targetIndex > nodes.Count - 1)
                        targetIndex = 0;

                    if (targetIndex < 0)
                        targetIndex = nodes.Count - 1;

                    indexForAttack = selectedUnit.CurrentAttack;
                    return nodes[targetIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// A click on the already-focused node commits the command when no action is chosen or when
        /// the current attack needs a target. Otherwise, clicking a unit switches selection if no
        /// action is chosen or the action cannot be used on that node. Any remaining click only
        /// refocuses. True comes only from CommandOnNode.
        /// </summary>
        public override bool NodeClicked(Node node)
        {
            if (
                node == selectedNode &&
                (currentSelectedAction == PlayerSelectedAction.None ||
                 !(selectedUnit.CurrentAttack is {WithoutTarget: true})))
                return CommandOnNode(node);

            var n = node.GetActiveObject() as IUnit;

            if (n != null)
                if (currentSelectedAction == PlayerSelectedAction.None ||
                    !selectedUnit.CanExecuteCurrentActionOnTarget(node))
                    if (SelectUnit(n, UnitManuallyChanged))
                        return false;

            FocusNode(node);

            return false;
        }

        private bool CommandOnNode(Node node)
        {
            // Only AI units are reported as clicked enemies; the command below runs either way.
            var clickedUnit = node.GetActiveObject() as IUnit as AIUnit;
            if (clickedUnit != null)
            {
                SetEnemyUnitClicked(clickedUnit);
            }

            switch (currentSelectedAction)
            {
                case PlayerSelectedAction.Move:
                    return HandleMoveClicked(node);
                case PlayerSelectedAction.InteractAction:
                case PlayerSelectedAction.Attack:
                    return HandleAttackOrInteractActionClicked(node);
            }

            return false;
        }

        /// <summary>
        /// Clicking a unit switches selection instead of moving. Units whose move acts on other
        /// units use grid.GetPath directly and return false even after moving. For empty or
        /// prop-occupied nodes, the unit's own node is prepended so the path starts where the unit
        /// stands. True is returned only after a successful move, once the preview has been
        /// cleared.
        /// </summary>
        private bool HandleMoveClicked(Node node)
        {
            var unit = node.GetActiveObject() as IUnit;
            if (SelectUnit(unit, UnitManuallyChanged))
                return false;

            if (selectedUnit.IsMoveActionExecutableOnUnits())
            {
                var path = grid.GetPath(selectedUnit.currentNode, node, selectedUnit.GetRange(), false, true);
                if (selectedUnit.IsMoveOnPathExecutable(path))
                {
                    selectedUnit.MoveOnPath(path, true);
                    SelectAction(PlayerSelectedAction.None);
                }

                return false;
            }

            if (node.GetActiveObject() == null || node.ActivePropObject != null)
            {
                var nodes = CalculatePath(node, out var isPathForbidden);
                if (nodes == null)
                    return false;

                if (!nodes.Contains(selectedUnit.currentNode))
                    nodes.Insert(0, selectedUnit.currentNode);

                if (!isPathForbidden && selectedUnit.MoveOnPath(nodes, true))
                {
                    ClearNodePath();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For jump movement, the path is just the target node, and only if that node is passable
        /// and not on a higher tile level than the unit. Jumps are forbidden when there is no path,
        /// the target lies outside the movement reach, or it is outside a line-of-sight radius of
        /// 5. Other paths are forbidden when any node lies outside the reachable set: 4 path nodes
        /// with 3 in reach gives 3 != 4. A null non-jump path is not flagged forbidden, so callers
        /// check for null.
        /// </summary>
        private List<Node> CalculatePath(Node node, out bool isPathForbidden)
        {
            List<Node> path = null;

            if (selectedUnit.GetMovementSearchType() == GridSearchType.BasicJump)
            {
                if (node.TileCharacteristics.passable && selectedUnit.currentNode.tileLevel >= node.tileLevel)
                    path = new List<Node> {node};
            }
            else
            {
                path = grid.GetPath(selectedUnit.currentNode, node, selectedUnit.GetRange(), false, false);
            }

            var nodes = grid.GetReachableNodes(
                GridSearches.GetReachableNodes(selectedUnit.GetMovementSearchType()),
                selectedUnit.currentNode, selectedUnit.GetRange(), grid);

            isPathForbidden = false;

            if (selectedUnit.GetMovementSearchType() == GridSearchType.BasicJump)
            {
                var los = grid.GetReachableNodes(GridSearches.GetReachableNodes(GridSearchType.LosVisible),
                    selectedUnit.currentNode, 5, grid);

                isPathForbidden = path == null || !nodes.Contains(path.First()) ||
                                  los.Intersect(path).Count() != path.Count;
            }
            else if (path != null)
            {
                isPathForbidden = nodes.Intersect(path).Count() != path.Count;
            }

            return path;
        }

        /// <summary>
        /// Executes only when the node is inside the item action's reachable set and
        /// TryExecuteAction succeeds, then resets the action to None. On failure with hasTarget
        /// set, the click is treated as a unit selection.
        /// </summary>
        private bool HandleAttackOrInteractActionClicked(Node node, bool hasTarget = true)
        {
            var itemAction = selectedUnit.GetSelectedItemAction();
            int strSearch = (int) (itemAction?.searchType ?? 0);

            var nodes = grid.GetReachableNodes(GridSearches.GetReachableNodes((GridSearchType) strSearch),
                selectedUnit.currentNode, itemAction?.GetRange() ?? 0, grid);

            if (nodes.Contains(node) && selectedUnit.TryExecuteAction(node))
            {
                SelectAction(PlayerSelectedAction.None);
                return true;
            }

            if (hasTarget)
            {
                var n = node.GetActiveObject() as IUnit;
                SelectUnit(n, UnitManuallyChanged);
            }

            return false;
        }

        /// <summary>
        /// Clears the old targets and any pending visual update, and focuses the node even when it
        /// is out of range. The damage preview list holds the main target, skipped when it is the
        /// unit's own node and the action cannot target self, followed by every area-of-effect
        /// node.
        /// </summary>
        private void MarkNodeForAttack(Node node, AttackItemAction itemAction, List<Node> nodes)
        {
            gridUI.ClearTargets();
            gridUI.CancelUpdateVisuals();

            selectedNode = node;

            if (!nodes.Contains(node))
                return;

            var targetsInfo = new List<DamageInfo>();
            if (selectedNode != selectedUnit.currentNode || selectedUnit.CanBeExecutedOnSelf())
            {
                var unit = node.GetActiveObject() as IUnit;
                targetsInfo.Add(new DamageInfo((IAttackable) unit, node, CalculateDamage(itemAction),
                    itemAction.GetAttackBuffs(unit)));
                gridUI.SelectTarget(selectedNode);
            }

            var bonusTargets = selectedUnit.GetCurrentAttackAoeNodes(selectedUnit.currentNode, selectedNode, grid);

            for (var i = 0; i < bonusTargets.Count; i++)
            {
                targetsInfo.Add(bonusTargets[i]);
                gridUI.SelectTarget(bonusTargets[i].Node);
            }

            //Mark path for player in terms of direction
            selectedUnit.MarkMoveNode(selectedUnit.currentNode, selectedNode);

            // Passes the collected damage previews to the list overload, not the index-cycling
            // SelectTarget above.
            SelectTarget(targetsInfo);

            var u = selectedUnit;
            // Release and instant-detonate actions execute as soon as a target is marked, then
            // return the player to Attack mode.
            if (u.GetSelectedItemAction() is ReleaseItemAction || u.GetSelectedItemAction() is DetonateInstantAttack)
            {
                if (u.TryExecuteAction(node))
                    SelectAction(PlayerSelectedAction.Attack);
            }
        }


        /// <summary>
        /// Reads selectedNode, so the caller must set it first, as MarkNodeForAttack does.
        /// Precedence: an active TickSkinned trait on the target unit returns the trait's value.
        /// Otherwise an attackable target gets the item action's calculation, and a shopping-cart
        /// prop with a detonate attack gets that attack's damage. In every other case the value is
        /// the shotgun damage, or 0.
        /// </summary>
        int CalculateDamage(AttackItemAction itemAction)
        {
            var unit = selectedNode.GetActiveObject() as Unit;
            if (unit != null)
            {
                var tickSkinned = unit.GetTraitByType<TickSkinned>() as TickSkinned;
                if (tickSkinned != null && tickSkinned.IsActive)
                {
                    return tickSkinned.Value;
                }
            }

            if (selectedNode.GetActiveObject() is IAttackable)
            {
                return itemAction.GetCalculatedDamage(selectedUnit.currentNode, selectedUnit,
                    selectedNode.GetActiveObject() as IAttackable, true);
            }

            if (selectedNode.GetActiveObject() is ShoppingCartProp)
            {
                var m = itemAction as DetonateAttack;
                if (m != null)
                    return m.Damage;
            }

            var damageMode = itemAction as ShotgunItemAttack;

            return damageMode?.Damage ?? 0;
        }

        /// <summary>
        /// Runs the current action on the unit's own node; hasTarget is false so a failure does not
        /// change the selection.
        /// </summary>
        public void ExecuteAttackActionWithoutTarget()
        {
            HandleAttackOrInteractActionClicked(selectedUnit.currentNode, false);
        }

        /// <summary>
        /// Only attacks without a target are previewed here, immediately on the unit's own node.
        /// </summary>
        protected override void NewAttackActionSelected()
        {
            if (selectedUnit.CurrentAttack is not {WithoutTarget: true})
                return;

            var itemAction = selectedUnit.GetSelectedItemAction();
            var strSearch = (int) (itemAction?.searchType ?? 0);

            var nodes = grid.GetReachableNodes(GridSearches.GetReachableNodes((GridSearchType) strSearch),
                selectedUnit.currentNode, itemAction?.GetRange() ?? 0, grid);

            if (selectedUnit.CanExecuteCurrentActionOnTarget(selectedUnit.currentNode))
                MarkNodeForAttack(selectedUnit.currentNode, itemAction, nodes);
        }

        /// <summary>
        /// Each turn starts from unit index 0. If SelectUnitOnTurnStart finds no unit, any in-range
        /// unit is deselected and the turn is passed on through postTurn. SetPreTurnFinished runs
        /// in both cases, after postTurn when there are no units.
        /// </summary>
        public override void OnPreturnFinished()
        {
            turnState = PlayerTurnState.Playing;

            selectedUnitIndex = 0;

            var unitsExist = SelectUnitOnTurnStart();

            if (!unitsExist)
            {
                if (units.Count > 0 && selectedUnitIndex >= 0 && selectedUnitIndex < units.Count)
                    selectedUnit.SetSelected(false);

                turnState = PlayerTurnState.Waiting;
                postTurn();
            }

            SetPreTurnFinished();
        }

        /// <summary>
        /// Builds the union of sight-reachable nodes from every unit, using its hacked replacement
        /// when active, with a radius of 1000. Duplicates are skipped so each node appears once.
        /// </summary>
        public override List<Node> GetAllVisibleNodes()
        {
            var nodes = new List<Node>();
            for (var j = 0; j < units.Count; j++)
            {
                // Shadows the selectedUnit property inside this loop.
                var selectedUnit = units[j];
                Unit selUnit;

                var hack = selectedUnit.HackedUnit;
                if (hack != null && hack.IsHacked)
                    selUnit = selectedUnit.HackedUnit;
                else
                    selUnit = selectedUnit;


                var visibleNodes = grid.GetReachableNodes(
                    GridSearches.GetReachableNodes(GridSearchType.SightReachable),
                    selUnit.currentNode, 1000, grid);

                foreach (var visibleNode in visibleNodes)
                {
                    if (!nodes.Contains(visibleNode))
                        nodes.Add(visibleNode);
                }
            }

            return nodes;
        }

        public override void SelectAction(PlayerSelectedAction selectedAction)
        {
            // None is always accepted, Move only while the unit has not moved, and Attack or
            // Interact only with action points above 0. Any other request is ignored without
            // feedback.
            if (selectedAction == PlayerSelectedAction.None ||
                (selectedAction == PlayerSelectedAction.Move && !selectedUnit.hasMooved) ||
                ((selectedAction == PlayerSelectedAction.Attack ||
                  selectedAction == PlayerSelectedAction.InteractAction) && selectedUnit.GetActionPoints() > 0))
            {
                currentSelectedAction = selectedAction;
                // Activators are set up on the roster unit at selectedUnitIndex, not on the hacked
                // replacement that selectedUnit may return.
                units[selectedUnitIndex].SetupActivators(units[selectedUnitIndex].currentNode);

                base.SelectAction(currentSelectedAction);
                gridUI.UpdateVisuals();
            }
        }

        /// <summary>
        /// Same guard as SelectAction, but only stores the action and refreshes visuals, skipping
        /// activators and the base call.
        /// </summary>
        public override void SelectActionWithoutActivators(PlayerSelectedAction selectedAction)
        {
            if (selectedAction == PlayerSelectedAction.None ||
                (selectedAction == PlayerSelectedAction.Move && !selectedUnit.hasMooved) ||
                ((selectedAction == PlayerSelectedAction.Attack ||
                  selectedAction == PlayerSelectedAction.InteractAction) && selectedUnit.GetActionPoints() > 0))
            {
                currentSelectedAction = selectedAction;
                gridUI.UpdateVisuals();
            }
        }

        protected override void ClearNodePath()
        {
            base.ClearNodePath();
            gridUI.ClearNodesVisual();
        }

        #region IOriginator

        /// <summary>
        /// Generated lazily on first request and reused afterwards.
        /// </summary>
        public Guid OriginatorId()
        {
            if (_originatorId != Guid.Empty)
                return _originatorId;

            _originatorId = Guid.NewGuid();
            return _originatorId;
        }

        public IMemento CreateMemento()
        {
            return new TbPlayerMemento {SelectedAction = currentSelectedAction};
        }

        /// <summary>
        /// Other memento types are ignored. Restoring calls base.SelectAction directly, bypassing
        /// this class's guard and activator setup, so the saved action applies even if the unit has
        /// since moved or has no action points.
        /// </summary>
        public void SetupFromMemento(IMemento memento)
        {
            if (memento is not TbPlayerMemento m)
                return;

            currentSelectedAction = m.SelectedAction;
            base.SelectAction(currentSelectedAction);
            gridUI.UpdateVisuals();
        }

        #endregion
    }
}
