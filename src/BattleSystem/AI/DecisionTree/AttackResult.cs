/*
 * Carries out an AI unit's attack decision: Evaluate settles which item action to use, picks a
 * target among the nodes that action reaches, then executes the action on the target's node. A
 * defending item action first looks for a friendly AI unit in reach. Otherwise a selection with
 * range 1 or less can be swapped when a longer-range action is off cooldown. A taunt effect with a
 * target limits the choice to that target, and without one the subclass hook GetTargetUnit
 * decides. GetNextTargetUnit is the shared default ranking, also used by movement results.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public abstract class AttackResult : DecisionResult
    {
        /// <summary>
        /// Subclasses return the target from the nodes the selected action reaches, or null when
        /// none suits; Evaluate casts the result to IActiveObject.
        /// </summary>
        public abstract IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit);

        public override void Evaluate(AIUnit client)
        {
            AttackItemAction selectedItem = client.GetSelectedItemAction();

            
            IActiveObject targetUnit = null;
            // For defending actions the target is a non-enemy unit; if none is in reach,
            // targetUnit stays null and ordinary target selection below runs instead.
            if (selectedItem is DeffendingItemAction)
            {
                targetUnit = GetDefendingTarget(client);
            }
            
            if (targetUnit == null)
            {
                //Selecting correct attack type
                if (selectedItem.GetRange() <= 1)
                {
                    // On the first attack action with range above 1 that is off cooldown, the
                    // client's last attack action is selected and the selection is re-read.
                    for (int i = 0; i < client.AttackActions.Count; i++)
                    {
                        if (client.AttackActions[i] is AttackItemAction action && !action.IsInCooldown() && action.GetRange() > 1)
                        {
                            client.SelectLastAttackAction();
                            selectedItem = client.GetSelectedItemAction();
                            break;
                        }
                    }
                }

                // A null selection yields an empty node list, so both lookups below find nothing.
                var targets = selectedItem != null ? client.getReachableNodes(client.currentNode, selectedItem) : new List<Node>();
                //calculating if we have taunted
                if (client.UseAttackActionEffectType<ActionEffectTaunt>() is ActionEffectTaunt tauntEffect && tauntEffect.Target != null)
                {
                    // The taunting unit counts only if it stands on a node the action reaches;
                    // otherwise targetUnit stays null.
                    foreach (var target in targets)
                    {
                        if (target.GetActiveObject() == tauntEffect.Target)
                        {
                            targetUnit = tauntEffect.Target;
                            break;
                        }
                    }
                }
                else
                //lets find good target
                {
                    // The as-cast turns an IAttackable that is not also an IActiveObject into
                    // null.
                    targetUnit = GetTargetUnit(targets, client) as IActiveObject;
                }
            }

            // For suicidal AI units, the first attack action is cast to CanRangeItemAction and
            // SetCanInHand is called before the action executes.
            if (client.IsSpecificType(Core.DecisionTreeType.SuicidalAI))
            {
                (client.AttackActions[0] as CanRangeItemAction).SetCanInHand();
            }

            client.TryExecuteAction(targetUnit.currentNode);
        }

        /// <summary>
        /// Returns the first AI unit, in reachable-node order, that is not an enemy of the client
        /// and is not the client itself, or null if there is none.
        /// </summary>
        private IActiveObject GetDefendingTarget(AIUnit client)
        {
            var targetAction = client.GetSelectedItemAction();
            var targets = client.getReachableNodes(client.currentNode, targetAction).FindAll(n =>
            {
                var activeObject = n.GetActiveObject();
                if (activeObject != null && activeObject is AIUnit && !activeObject.IsEnemyTo(client) && (activeObject as AIUnit) != client)
                {
                    return true;
                }

                return false;
            }).Select(n => n.GetActiveObject() as AIUnit);

            if (targets.Any())
            {
                return targets.First();
            }

            return null;
        }
        
        /// <summary>
        /// Single pass that keeps two best-so-far picks: one among non-hacked targetable enemies
        /// plus any BoatPusher, one among hacked enemies. The non-hacked pick wins whenever it
        /// exists, so a hacked enemy with 2 HP loses to a normal enemy with 9 HP. Returns null when
        /// both are empty.
        /// </summary>
        public static IAttackable GetNextTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            IActiveObject target = null;
            IUnit hackedTarget = null;

            for (int i = 0; i < reachableNodes.Count; i++)
            {
                IUnit u = reachableNodes[i].GetActiveObject() as IUnit;

                if (u != null && unit.IsEnemyTo(u) && u.IsTargetable)
                {
                    if (u.IsHacked)
                    {
                        if (hackedTarget == null || IsBetterTarget(unit, u, hackedTarget))
                        {
                            hackedTarget = u;
                        }
                    }
                    else
                    if (target == null || IsBetterTarget(unit, u, target))
                    {
                        target = u;
                    }
                }
                else if (reachableNodes[i].GetActiveObject() is BoatPusher p && (target == null || IsBetterTarget(unit, p, target)))
                {
                    target = p;
                }
            }

            return (target as IAttackable) ?? hackedTarget;
        }
        
        /// <summary>
        /// Lower health wins outright; on equal health the smaller squared distance to the unit
        /// wins, and a full tie keeps the old target. Example: both at 5 HP, new at squared
        /// distance 4 and old at 9, so the new one is better.
        /// </summary>
        private static bool IsBetterTarget(IActiveObject unit, IActiveObject newTarget, IActiveObject oldTarget)
        {
            if (newTarget.GetHealthPoints() < oldTarget.GetHealthPoints())
            {
                return true;
            }
            if (newTarget.GetHealthPoints() > oldTarget.GetHealthPoints())
            {
                return false;
            }
            float nDist2 = (newTarget.WorldPos() - unit.WorldPos()).sqrMagnitude;
            float oDist2 = (oldTarget.WorldPos() - unit.WorldPos()).sqrMagnitude;
            return nDist2 < oDist2; // let's attack the nearer target
        }
    }
}
