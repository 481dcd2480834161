/*
 * Picks the attack for a unit that holds a ring melee action and a lifesteal attack. It scans the
 * neighbouring nodes, counts adjacent enemies, keeps the one with the fewest health points as the
 * target, and notes whether any adjacent unit is not an enemy. With two or more adjacent enemies,
 * no adjacent non-enemy and the ring off cooldown, the ring is used. Otherwise the lifesteal
 * attack is aimed at the same target.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;


namespace VeldeFen.Highwater.BattleSystem.AI.Results
{
	public class MonsterAttackResult : AttackResult
	{
		public override IAttackable GetTargetUnit(List<Node> reachableNodes, AIUnit unit)
		{
			return GetNextTargetUnit(reachableNodes, unit);
		}

		public override void Evaluate(AIUnit client)
		{
			var nearEnemies = 0;
			IUnit nextTarget = null;
			var canHitOnlyEnemies = true;

			//Check if next to more than one target
			for (var i = 0; i < client.currentNode.Neighbours.Length; i++)
			{
				if (client.currentNode.Neighbours[i] != null)
				{
					if (client.currentNode.Neighbours[i].GetActiveObject() is IUnit activeObj)
					{
						if (activeObj.IsEnemyTo(client))
						{
							nearEnemies++;
							if (nextTarget == null)
							{
								nextTarget = activeObj;
							}
							else if (nextTarget.GetHealthPoints() > activeObj.GetHealthPoints())
							{
								nextTarget = activeObj;
							}
						}
						else
						{
							// A single adjacent non-enemy rules out the ring attack below,
							// whatever the enemy count.
							canHitOnlyEnemies = false;
						}
					}
				}
			}

			//Best Target next to enemies and can't hit friendly units
			if (nearEnemies >= 2 & canHitOnlyEnemies)
			{
				var ring = client.AttackActions.Find(p => p is RingMeleeItemAction) as RingMeleeItemAction;
				if (!ring.IsInCooldown())
				{
					client.SelectAttackAction(client.AttackActions.IndexOf(ring));
					client.TryExecuteAction(nextTarget.currentNode);
					return;
				}

			}
				
			//Default attack behaviour
			var lifestealAttack = client.AttackActions.Find(p => p is LifestealItemAttack) as LifestealItemAttack;
			client.SelectAttackAction(client.AttackActions.IndexOf(lifestealAttack));
			client.TryExecuteAction(nextTarget.currentNode);
		}
	}
}
