/*
 * Attack check for robots that may pick a special action before the usual target search. A usable
 * clone action short-circuits to true. Otherwise a cripple-and-stun action is selected, or a
 * ranged one while it is cooling down, and the inherited GetTargetQuerry decides. Selection goes
 * through SelectAttackAction by index into AttackActions.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Linq;
using System;

namespace VeldeFen.Highwater.BattleSystem.AI.Queries
{
    public class RobotCanAttackQuery : CanAttackQuery
    {
        public RobotCanAttackQuery()
        {
            Decide = (AIUnit unit) => GetTargetQuerry(unit);
        }

        public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            return GetNextTargetUnit(reachableNodes, unit);
        }

        protected override bool GetTargetQuerry(AIUnit unit)
        {
            // A clone needs no target, so the inherited target search is skipped once it is
            // selected.
            if (TrySetCloneAttack(unit))
            {
                return true;
            }
            TrySetCrippleAndStunOrRangeAttack(unit);
            return base.GetTargetQuerry(unit);
        }

        /// <summary>
        /// Selects the first clone action out of cooldown when the robot has action points, more
        /// than 1 health point and a tile to place the clone. Otherwise it changes nothing and
        /// returns false.
        /// </summary>
        private bool TrySetCloneAttack(AIUnit unit)
        {
            if (unit.GetActionPoints() <= 0)
            {
                return false;
            }
            if (unit.GetHealthPoints() <= 1)
            {
                return false;
            }
            bool containsClone = unit.AttackActions.Any(d => d is CloneItemAction);
            if (!containsClone)
            {
                return false;
            }
            // Non-clone actions give null, and null == false is false, so only clone actions not
            // in cooldown match.
            IActionItem cloneAction = unit.AttackActions.FirstOrDefault(c => (c as CloneItemAction)?.IsInCooldown() == false);
            if(cloneAction == null)
            {
                return false;
            }
            bool isSwimmer = unit.GetTraitByType<Swimmer>() != null;
            // Candidate tiles are reachable with the clone action, hold no targetable object, and
            // are not flooded unless the robot has the Swimmer trait.
            List<Node> nodesForPlacements = unit.getReachableNodes(unit.currentNode, cloneAction as AttackItemAction).Where(n => n.GetActiveObject()?.IsTargetable != true).Where(n => !n.TileCharacteristics.flooded | isSwimmer).ToList();
            var enemies = unit.getEnemyUnits();
            float longestCostFromNearestEnemy = 0;
            Node clonePossiblePlacementNode = null;
            nodesForPlacements.ForEach(nodeInReach =>
            {
                // Each tile is scored by its cheapest path cost from any enemy; with no enemies
                // the score stays at positive infinity.
                float nearestEnemyCost = float.PositiveInfinity;
                enemies.ForEach(enemy =>
                {
                    var path = unit.getPathToNode(enemy, nodeInReach);
                    int cost = unit.getPathCost(path);
                    if (cost < nearestEnemyCost)
                    {
                        nearestEnemyCost = cost;
                    }
                });
                // Keeps the tile farthest from its nearest enemy, and later tiles win ties: of
                // tiles scored 3 and 5, the one scored 5 is kept.
                if (nearestEnemyCost >= longestCostFromNearestEnemy)
                {
                    longestCostFromNearestEnemy = nearestEnemyCost;
                    clonePossiblePlacementNode = nodeInReach;
                }
            });
            if (clonePossiblePlacementNode == null)
            {
                return false;
            }
            unit.SelectAttackAction(unit.AttackActions.IndexOf(cloneAction));
            return true;
        }

        /// <summary>
        /// Acts only for robots that carry a cripple-and-stun action. That action is selected when
        /// out of cooldown, else the first RangeItemAction is. A robot with neither usable throws.
        /// </summary>
        private void TrySetCrippleAndStunOrRangeAttack(AIUnit unit)
        {
            var hasCrippleAttack = unit.AttackActions.Any(d => d is CrippleAndStunAction);
            if (!hasCrippleAttack)
            {
                return;
            }
            
            IActionItem cripleAction = unit.AttackActions.FirstOrDefault(c => (c as CrippleAndStunAction)?.IsInCooldown() == false);
            if(cripleAction != null)
            {
                unit.SelectAttackAction(unit.AttackActions.IndexOf(cripleAction));
                return;
            }
            IActionItem rangeAction = unit.AttackActions.FirstOrDefault(c => c is RangeItemAction);
            if (rangeAction != null)
            {
                unit.SelectAttackAction(unit.AttackActions.IndexOf(rangeAction));
                return;
            }

            throw new Exception("Setup of robot ai unit actions is not good, check editor");
        }
    }
}
