/*
 * Moves a unit toward the cheapest-to-reach generator prop that is not destroyed, ignoring
 * enemies. The path falls back to one that ignores obstacles, is trimmed to range and kept from
 * ending on hazard tiles, and a path of only the start node ends movement.
 */
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;

namespace VeldeFen.Highwater.BattleSystem.AI.Results
{
    public class VikingMoveResult : DecisionResult
    {
        public override void Evaluate(AIUnit client)
        {
            List<IActiveObject> properties = client.getAttackableProps();
            IActiveObject target = null;

            // The target == null check makes the first undestroyed generator win regardless of
            // this starting value of 0.
            float escapeCost = 0;

            List<IActiveObject> generators = properties.FindAll(P => P is GeneratorProp || P is GeneratorChildProp);

            for (int i = 0; i < generators.Count; i++)
            {
                if ((generators[i] as IAttackable).IsDestroyed) continue;

                List<Node> pathToTarget = client.getPathToTarget(client, generators[i].currentNode);
                int attackCost = client.getPathCost(pathToTarget);

                if (target == null || escapeCost > attackCost)
                {
                    target = generators[i];
                    escapeCost = attackCost;
                }
            }

            // Unlike the other exits, this one neither removes movement points nor calls
            // DecideOnNextAction.
            if (target == null)
                return;

            List<Node> path = client.getPathToTarget(client, target.currentNode) ?? client.getPathToTargetIgnoringObstacles(client, target.currentNode);

            if (path == null)
            {
                client.RemoveMovementPoints();
                client.DecideOnNextAction();
                return;
            }

            while (client.getPathCost(path) > client.GetRange())
            {
                path.RemoveAt(path.Count - 1);
            }

            // Passing false treats stun tiles as hazards too.
            MoveResult.ReducePathIfLastInDanger(path, false);

            if (path.Count == 1)
            {
                client.RemoveMovementPoints();
                client.DecideOnNextAction();
                return;
            }

            client.MoveOnPath(path);
        }
    }
}
