/*
 * Drives the AI attack turn for a unit whose selected item action may be a charge. With a charge
 * selected, a taunt effect that has a target sends the charge to the taunter's node. Without one,
 * the target is picked at random among enemies on a straight, level, dry, passable line from the
 * unit, and lines with no prop on them are preferred. Any other selected action falls back to the
 * base attack evaluation.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.Results
{
	public class BisonAttackResult : AttackResult
	{
		public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
		{
			return GetNextTargetUnit(reachableNodes, unit);
		}
		
		/// <summary>
		/// Returns right after a charge attempt, even when no node was found, so the base
		/// evaluation never runs while a charge is selected.
		/// </summary>
		public override void Evaluate(AIUnit client)
		{
			if (client.GetSelectedItemAction() is ChargeItemAction)
			{
				// The effect is fetched through the generic call and cast back to a taunt. A taunt
				// that has a target overrides the normal choice of charge target.
				var taunt = client.UseAttackActionEffectType<ActionEffectTaunt>() as ActionEffectTaunt;
				if (taunt != null && taunt.Target != null)
				{
					client.TryExecuteAction(taunt.Target.currentNode);
				}
				else
				{
					var node = GetChargeTargetNode(client);

					if (node != null)
					{
						client.TryExecuteAction(node);
					}
				}

				return;
			}

			base.Evaluate(client);
		}

		/// <summary>
		/// Returns null only when no enemy passes the line test. The unit's own node sets the tile
		/// level that the line must keep.
		/// </summary>
		private static Node GetChargeTargetNode(AIUnit unit)
		{
			var enemies = unit.getEnemyUnits();
			List<Unit> reachableUnits = new List<Unit>();
			List<Unit> enemiesWithoutPropOnPath = new List<Unit>();

			enemies.ForEach(enemy =>
			{
				var nodesOnStraightLineToTarget = GridSearches.GetNodesOnLine(unit.currentNode, enemy.currentNode, unit.getGrid(), true);
				// One node off the unit's tile level, flooded or impassable rules out the whole
				// line, so this enemy is skipped entirely.
				if (nodesOnStraightLineToTarget.Any(node => node.tileLevel != unit.currentNode.tileLevel || node.TileCharacteristics.flooded || !node.TileCharacteristics.passable))
				{
					return;
				}
				
				reachableUnits.Add(enemy as Unit);
				
				// Enemies whose line has no prop on any node form the preferred pool. A reachable
				// enemy behind a prop stays only in the fallback pool.
				if (nodesOnStraightLineToTarget.All(node => node.GetActiveObject() is not Props.Prop))
				{
					enemiesWithoutPropOnPath.Add(enemy as Unit);
				}
			});

			if (enemiesWithoutPropOnPath.Count > 0)
			{
				// Integer Random.Range excludes its upper bound, so with 3 clear targets the index
				// is 0, 1 or 2.
				var random = UnityEngine.Random.Range(0, enemiesWithoutPropOnPath.Count);
				return enemiesWithoutPropOnPath[random].currentNode;
			}

			if (reachableUnits.Count == 0)
			{
				return null;
			}
			
			var reachableUnitsCount = UnityEngine.Random.Range(0, reachableUnits.Count);
			return reachableUnits[reachableUnitsCount].currentNode;
		}
	}
}
