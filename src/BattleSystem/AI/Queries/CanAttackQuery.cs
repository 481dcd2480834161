/*
 * Forms the shared base for attack decisions, with GetTargetQuerry doing the checks. It skips a
 * unit whose action is still running, picks an action (defend, underwater melee or the priority
 * attack), gathers the nodes that action can reach, and finds a target. The target is the taunt
 * source when one is set, and otherwise whatever the subclass's GetTargetUnit returns. The chosen
 * action's CanExecuteOnTarget then has the last word. Action selection changes the unit as a side
 * effect, even when the method later returns false.
 */
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Core;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;

namespace VeldeFen.Highwater.BattleSystem.AI.Queries
{
    public abstract class CanAttackQuery : DecisionQuery
    {
        /// <summary>
        /// Subclasses pick a target from the nodes the selected action reaches; null means there is
        /// no target.
        /// </summary>
        public abstract IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit);

        protected virtual bool GetTargetQuerry(AIUnit unit)
        {
            if (unit.turnState == UnitTurnState.ActionInProgress)
            {
                return false;
            }

            // A selected action must already exist, since it is compared against and replaced
            // below.
            if (unit.GetActionPoints() > 0 && unit.GetSelectedItemAction() != null)
            {
                AttackItemAction action = unit.GetPriorityAction();

                // CanDeffend selects the defend action itself. The method returns true at once
                // unless the unit stands on a sunken tile; in that case the underwater branch
                // below overrides the selection.
                if (CanDeffend(unit))
                {
                    if(unit.currentNode.tileLevel != TileLevel.Sunken)
                    {
                        return true;
                    }
                }else if(action is DeffendingItemAction _)
                {
                    // A defending priority action that cannot be used is swapped for the first
                    // attack action.
                    action = unit.AttackActions[0] as AttackItemAction;
                }

                var poisonAction = unit.AttackActions.Find(p => p is UnderWaterMeleeItemAction) as UnderWaterMeleeItemAction;
                // On a sunken tile only the underwater melee action is allowed; a unit without one
                // cannot attack from there.
                if (unit.currentNode.tileLevel == TileLevel.Sunken)
                {
                    if (poisonAction != null)
                    {
                        unit.SelectAttackAction(unit.AttackActions.IndexOf(poisonAction));
                    }
                    else
                    {
                        return false;
                    }
                }
                else if(unit.GetSelectedItemAction() != action)
                {
                    unit.SelectAttackAction(unit.AttackActions.IndexOf(action));
                }

                // The reachable nodes come from whichever action ended up selected above, not from
                // the priority action.
                List<Node> reachableNodes = unit.getReachableNodes(unit.currentNode, unit.GetSelectedItemAction());

                IActiveObject target = null;

                ActionEffectTaunt taunt = unit.GetAttackActionEffectType<ActionEffectTaunt>() as ActionEffectTaunt;

                // A taunt forces the target. The taunt source is used only if it sits on a
                // reachable node; otherwise target stays null and the method returns false.
                if (taunt == null || taunt.Target == null)
                {
                    target = GetTargetUnit(reachableNodes, unit) as IActiveObject;
                }
                else
                {
                    foreach (Node node in reachableNodes)
                    {
                        if (node.GetActiveObject() == taunt.Target)
                        {
                            target = taunt.Target;
                            break;
                        }
                    }
                }

                if (target != null)
                {
                    return unit.GetSelectedItemAction().CanExecuteOnTarget(unit, target.currentNode);
                }

            }

            return false;
        }

        /// <summary>
        /// Any attackable prop that is not a gate is returned at once, so a prop later in the list
        /// wins over enemies found earlier. Among targetable enemies, the one with the lowest
        /// health wins, and ties keep the earlier node; for example, enemies with 5 and 3 health
        /// give the one with 3.
        /// </summary>
        protected IAttackable GetNextTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            IUnit bestTarget = null;

            for (int i = 0; i < reachableNodes.Count; i++)
            {
                if (reachableNodes[i].GetActiveObject() is Prop && !(reachableNodes[i].GetActiveObject() is GateProp) &&
                    !(reachableNodes[i].GetActiveObject() is GatePropElement) && reachableNodes[i].GetActiveObject() is IAttackable)
                {
                    return reachableNodes[i].GetActiveObject() as IAttackable;
                }

                if (reachableNodes[i].GetActiveObject() != null && reachableNodes[i].GetActiveObject() is IAttackable && unit.IsEnemyTo(reachableNodes[i].GetActiveObject())
                    && reachableNodes[i].GetActiveObject().IsTargetable && !(reachableNodes[i].GetActiveObject() is GateProp) &&
                    !(reachableNodes[i].GetActiveObject() is GatePropElement))
                {
                    IUnit potentialBestTarget = reachableNodes[i].GetActiveObject() as IUnit;

                    if (bestTarget == null || bestTarget.GetHealthPoints() > potentialBestTarget.GetHealthPoints())
                    {
                        bestTarget = potentialBestTarget;
                    }
                }
            }

            return bestTarget;
        }

        /// <summary>
        /// Succeeds only with a defending action off cooldown and at least one non-enemy AIUnit
        /// other than the unit itself in that action's reach; on success it also selects that
        /// action.
        /// </summary>
        public bool CanDeffend(AIUnit unit)
        {
            bool hasDeffendingItemAction = unit.AttackActions.Any(d => d is DeffendingItemAction);
            if (hasDeffendingItemAction)
            {
                DeffendingItemAction action = unit.AttackActions.FirstOrDefault(d => (d as DeffendingItemAction)?.IsInCooldown() == false) as DeffendingItemAction;
                if (action != null)
                {
                    bool hasAllyInRange = unit.getReachableNodes(unit.currentNode, action)
                        .FindAll(n => n.GetActiveObject() is AIUnit potentialAlly && !potentialAlly.IsEnemyTo(unit) && potentialAlly != unit)
                        .Select(n => n.GetActiveObject() as AIUnit).Any();

                    if (hasAllyInRange)
                    {
                        unit.SelectAttackAction(unit.AttackActions.IndexOf(action));
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
