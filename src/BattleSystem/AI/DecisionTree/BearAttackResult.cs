/*
 * Works in two passes over the nodes the selected action reaches, with hackedTarget holding the
 * best pick in both. The first pass keeps the lowest-health targetable enemy that has a HoneyTrait
 * and returns it at once if one was found. The second pass returns the first Prop that is also
 * IAttackable. It is tested before any enemy check, so its side does not matter. Meanwhile the
 * second pass tracks the lowest-health targetable enemy as the fallback.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    /// <summary>
    /// Bear priority: targetable enemy honey carriers first, then the first attackable prop in node
    /// order, then the weakest targetable enemy.
    /// </summary>
    public class BearAttackResult : AttackResult
    {
        public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
        {
            IUnit hackedTarget = null;
            for (int i = 0; i < reachableNodes.Count; i++)
            {
                if (reachableNodes[i].GetActiveObject() != null && 
                    reachableNodes[i].GetActiveObject() is IUnit && 
                    unit.IsEnemyTo(reachableNodes[i].GetActiveObject()) && reachableNodes[i].GetActiveObject().IsTargetable &&
                    (reachableNodes[i].GetActiveObject() as IUnit).GetTraitByType<HoneyTrait>() != null)
                {
                    var honeyUnit = reachableNodes[i].GetActiveObject() as IUnit;
                    // Strict greater-than keeps the earlier unit on a health tie: two carriers at
                    // 4 HP leave the first one found.
                    if (hackedTarget == null 
                        || hackedTarget.GetHealthPoints() > honeyUnit.GetHealthPoints())
                    {
                        hackedTarget = honeyUnit;
                    }
                }
            }
            
            if (hackedTarget != null)
            {
                return hackedTarget;
            }
            
            // Reaching this loop means hackedTarget is null, so it is reused for the weakest-enemy
            // fallback.
            for (int i = 0; i < reachableNodes.Count; i++)
            {
                //bear always attacks props first,
                //because they are in his way forward
                if (reachableNodes[i].GetActiveObject() is Prop && reachableNodes[i].GetActiveObject() is IAttackable)
                {
                    // Returns at the first qualifying prop in node order, even when a weaker enemy
                    // on an earlier node was already recorded.
                    return reachableNodes[i].GetActiveObject() as IAttackable;
                }
                
                if (
                    reachableNodes[i].GetActiveObject() != null && 
                    reachableNodes[i].GetActiveObject() is IAttackable 
                    && unit.IsEnemyTo(reachableNodes[i].GetActiveObject()) 
                    && reachableNodes[i].GetActiveObject().IsTargetable) // bear always attacks the weakest unit
                {
                    var u = reachableNodes[i].GetActiveObject() as IUnit;
                    if (hackedTarget == null
                        || hackedTarget.GetHealthPoints() > u.GetHealthPoints())
                    {
                        hackedTarget = u;
                    }
                }
            }

            // Null when no honey carrier, no attackable prop and no targetable enemy is in reach.
            return hackedTarget;
        }
    }
}
