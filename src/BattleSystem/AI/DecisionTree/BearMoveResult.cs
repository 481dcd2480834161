/*
 * Moves a bear toward the candidate with the lowest path cost among enemy units and attackable
 * props, preferring HoneyTrait carriers whenever any exist. Each candidate's path from the client
 * is found and costed, and earlier candidates keep ties. The chosen path is trimmed from its end
 * to fit the client's movement range and then passed to MoveOnPath.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class BearMoveResult : DecisionResult
    {
        public override void Evaluate(AIUnit client)
        {
            IEnumerable<IActiveObject> targets = client.getEnemyUnits().Cast<IActiveObject>();
            var props = client.getAttackableProps();
            // Concat is lazy, so each loop below enumerates both source collections again.
            var combined = targets.Concat(props);
            
            //priority is Honey
            IActiveObject target = null;
            float targetDist = 0;
            
            foreach (var t in combined)
            {
                if (t is IUnit && (t as IUnit).GetTraitByType<HoneyTrait>() != null)
                {
                    var path = client.getPathToTarget(client, t.currentNode);
                    var cost = client.getPathCost(path);
                    if (target == null || targetDist > cost)
                    {
                        target = t;
                        targetDist = cost;
                    }
                }
            }
            
            if(target == null)
            {
                targetDist = 0;
                //move to attack target
                foreach (var t in combined)
                {
                    var path = client.getPathToTarget(client, t.currentNode);
                    var cost = client.getPathCost(path);
                    if (target == null || targetDist > cost)
                    {
                        target = t;
                        targetDist = cost;
                    }
                }
            }
            
            // With no enemy or prop, nothing moves and Evaluate returns without another decision.
            if (target != null)
            {
                var path = client.getPathToTarget(client, target.currentNode);
                // Drops nodes from the far end until the cost fits GetRange; a path costing 7 with
                // range 5 is cut back node by node until its cost is 5 or less.
                while (client.getPathCost(path) > client.GetRange())
                {
                    path.RemoveAt(path.Count - 1);
                }
                if (path != null)
                {
                    client.MoveOnPath(path);
                    return;
                }
            }
        }
    }
}
