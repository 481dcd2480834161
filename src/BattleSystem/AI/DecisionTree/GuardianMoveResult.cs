/*
 * Moves a guardian toward an enemy unit, or toward its taunt target when a taunt effect names one.
 * Without a taunt and while the owner is alive, the enemy with the lowest path cost from the owner
 * is chosen. Otherwise the enemy with the lowest path cost from the guardian itself is chosen. The
 * path is cut to fit movement range, then cut again before its first node on a different tile
 * level. This keeps the guardian on its current level.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class GuardianMoveResult : DecisionResult
    {
        public override void Evaluate(AIUnit client)
        {
            List<IUnit> enemyUnits = client.getEnemyUnits();

            IUnit targetUnit = null;
            float pathCost = float.PositiveInfinity;
            float ownerPathCost = float.PositiveInfinity;
            var action = client.GetAttackActionEffectType<ActionEffectTaunt>();
            //no taunt
            if (action == null || (action as ActionEffectTaunt).Target == null)
            {
                for (int i = 0; i < enemyUnits.Count; i++)
                {
                    var path = client.getPathToTarget(client, enemyUnits[i].currentNode);
                    var cost = client.getPathCost(path);

                    //my owner fights against the same enemy
                    if (client.Owner != null && !client.Owner.IsDead)
                    {
                        // The cost is measured from the owner's node to the enemy, not from the
                        // guardian, even though the guardian is what moves.
                        var ownerPath = client.getPathToTarget(client.Owner, enemyUnits[i].currentNode);
                        var ownerCost = client.getPathCost(ownerPath);
                        // pathCost and ownerPathCost are tracked apart; while the owner lives,
                        // only ownerPathCost decides and each enemy's own cost is ignored.
                        if (targetUnit == null || ownerPathCost > ownerCost)
                        {
                            ownerPathCost = ownerCost;
                            targetUnit = enemyUnits[i];
                        }
                    }
                    else if (targetUnit == null || pathCost > cost)
                    {
                        targetUnit = enemyUnits[i];
                        pathCost = cost;
                    }

                }
            }
        else targetUnit = (action as ActionEffectTaunt)?.Target;

            // With no enemies and no taunt, targetUnit is null and Evaluate does nothing.
            if (targetUnit != null)
            {
                var path = client.getPathToTarget(client, targetUnit.currentNode);
                if (path != null)
                {
                    while (client.getPathCost(path) > client.GetRange())
                    {
                        path.RemoveAt(path.Count - 1);
                    }

                    //count getPathCost before applying this computation
                    Node destinationNode = path.FirstOrDefault(n => n.tileLevel != client.currentNode.tileLevel);
                    if (destinationNode != null)
                    {
                        //cut the path before the first node on another level
                        path = path.GetRange(0, path.IndexOf(destinationNode));
                    }
                }
                    
                if (path != null)
                {
                    client.MoveOnPath(path);
                    return;
                }
                else
                {
                    // With no path, movement points are cleared and the unit goes back to its
                    // decision making.
                    client.RemoveMovementPoints();
                    client.DecideOnNextAction();
                }
            }
        }
    }
}
