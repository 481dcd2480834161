/*
 * Chooses the AI move for a unit that carries a jump-stun move action. When that action is off
 * cooldown, it counts the enemy neighbours of every node reachable by a basic jump within the
 * action's range. It then jumps to the node with the most enemy neighbours. Otherwise it selects
 * the plain move action and hands off to a new MoveResult.
 */
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;


namespace VeldeFen.Highwater.BattleSystem.AI.Results
{
	public class JumpStunMoveResult : DecisionResult
	{
		public override void Evaluate(AIUnit client)
		{
			//Select jump stun

			var jumpStun = client.MoveActions.Find(p => p is JumpStunAction) as JumpStunAction;

			if (jumpStun == null)
			{
				UnityEngine.Debug.LogError("MONSTER AI HAS NO JUMP STUN");
			}

			//Determine target node
			if (!jumpStun.IsInCooldown())
			{
				var reachableNodes = client.getAllMovementReachableNodes(client.currentNode, GridSearchType.BasicJump, jumpStun.Range);

				var maxNumberOfSurroundingEnemies = 0f;
				Node pointWithMaxEnemies = null;

				for (var n = 0; n < reachableNodes.Count; n++)
				{
					var enemyNumber = 0;

					for (var i = 0; i < reachableNodes[n].Neighbours.Length; i++)
					{
						if (reachableNodes[n].Neighbours[i] != null)
						{
							if (reachableNodes[n].Neighbours[i].GetActiveObject() is IUnit activeObj && activeObj.IsEnemyTo(client))
							{
								enemyNumber++;
							}
						}
					}

					// Strict greater-than means a node needs at least one adjacent enemy to be
					// chosen. A later node wins only with a higher count, so on a tie the first
					// node found is kept.
					if (enemyNumber > maxNumberOfSurroundingEnemies)
					{
						maxNumberOfSurroundingEnemies = enemyNumber;
						pointWithMaxEnemies = reachableNodes[n];
					}
				}

				if (pointWithMaxEnemies != null)
				{
					client.SelectMoveAction(client.MoveActions.IndexOf(jumpStun), null);
					// The two-node path goes straight from the current node to the landing node,
					// with no steps between.
					var path = new System.Collections.Generic.List<Node>{ client.currentNode, pointWithMaxEnemies };
					client.MoveOnPath(path);
					return;
				}
			}
			
			//Default move behaviour
			var moveAction = client.MoveActions.Find(p => p is MoveAction) as MoveAction;
			client.SelectMoveAction(client.MoveActions.IndexOf(moveAction), null);
			new MoveResult().Evaluate(client);
		}
	}
}
