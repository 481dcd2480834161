/*
 * Holds one hit's result: the target, its node, the damage and any buffs applied. The fields are
 * readonly, but the Buffs list itself can still be changed.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;

namespace VeldeFen.Highwater.BattleSystem.Units
{

	public class DamageInfo
	{
		public readonly IAttackable Attackable;
		public readonly Node Node;
		public readonly int Damage;
		public readonly List<BuffID> Buffs = new List<BuffID>();

		public DamageInfo(IAttackable attackable, Node node, int damage)
		{
			Attackable = attackable;
			Node = node;
			Damage = damage;
		}

		public DamageInfo(IAttackable attackable, Node node, int damage, List<BuffID> ids) : this(attackable, node, damage)
		{
			// Copies the ids into this object's own list, so later changes to the caller's list
			// don't reach it; a null list throws.
			foreach (var id in ids)
			{
				Buffs.Add(id);
			}
		}
	}
}
