/*
 * Spinning melee strike that hits every attackable neighbour of the attacker that is not in the
 * air. CanExecuteOnTarget ignores the chosen node and only asks whether a reachable neighbour
 * exists. StartItemAction snapshots the affected nodes and registers one wait per node.
 * ApplyEffectsOnHit then damages each node, spawns the particle at the attacker's tile and may
 * trigger an achievement.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Social.Achievements;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class RingMeleeItemAction : MeleeItemAction
    {
        private string alias;
        public override string Name { get { return alias; } }

        /// <summary>
        /// Nodes captured when the action starts; the hit and the achievement check both read this
        /// list.
        /// </summary>
        private List<Node> attackList = new List<Node>();
        public RingMeleeItemAction(int range, string alias, int damage, int totalAttacks, ItemAnimator.AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType, IUnit owner, bool isTemporarily = false, bool isEquiptable = false) : base(range, alias, damage, totalAttacks, animationUnitSetup, owner, weaponItemType, isTemporarily, isEquiptable)
        {
            this.searchType = GridSearchType.SightReachable;
            this.alias = alias.Length > 0 ? alias : "RingMelee";
            Damage = damage;
            visualItem = VisualItemGenerator.Instance.Get(animationUnitSetup.visualItemType);
            // The strike needs no chosen target, since it hits everything around the attacker.
            WithoutTarget = true;
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            foreach (Node node1 in owner.currentNode.Neighbours)
            {
                if (node1?.GetActiveObject() is IAttackable)
                {
                    // Airborne AIUnits cannot be hit.
                    if (!((node1.GetActiveObject() as AIUnit)?.InAir == true))
                    {
                        // Example: from the default level, a sunken neighbour only counts if it is
                        // flooded. Any pairing that involves Elevated counts only when both tiles
                        // share that level.
                        if (owner.currentNode.tileLevel == node1.tileLevel)
                            return true;
                        if (owner.currentNode.tileLevel == TileLevel.Elevated)
                            continue;
                        if (node1.tileLevel == TileLevel.Elevated)
                            continue;
                        if (owner.currentNode.tileLevel == default(TileLevel) && node1.tileLevel == TileLevel.Sunken && !node1.TileCharacteristics.flooded)
                            continue;
                        return true;
                    }
                }
            }
            return false;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            base.StartItemAction(owner, node);
            this.attackList = new List<Node>();
            // Passes the owner's node as origin, so the list is every grounded attackable
            // neighbour.
            foreach (DamageInfo damageInfo in GetAffectedNodes(owner.currentNode, node, null))
            {
                this.attackList.Add(damageInfo.Node);
            }
            // The initial count of 1 plus one Started per node: three neighbours give four entries
            // to finish.
            animationWaitingSystem.SetInitial(1);
            attackList.ForEach(a =>
            {
                animationWaitingSystem.Started();
            });
        }

        public override void ApplyEffectsOnHit()
        {
            foreach (Node node in this.attackList)
            {
                // An empty node still reports a finished reaction, which keeps the count
                // registered in StartItemAction balanced.
                if (node.GetActiveObject() == null)
                    OnReactionFinished();
                else
                    TakeDamage(node.GetActiveObject() as IAttackable, node, true);
            }
            TryTriggerHurricaneAchievement();
            ShowParticle();
        }

        private void ShowParticle()
        {
            Vector3 worldPos = owner.currentNode.WorldPosition;
            GameObject particle = VisualItemGenerator.Instance.GetParticle("Tornado Kick");
            if (particle != null)
            {
                GameObject newParticle = GameObject.Instantiate(particle);
                newParticle.transform.position = worldPos;
            }
        }

        public override List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            List<DamageInfo> damageList = new List<DamageInfo>();
            foreach (Node node1 in originNode.Neighbours)
            {
                if (node1?.GetActiveObject() is IAttackable attackable && !((node1.GetActiveObject() as AIUnit)?.InAir == true))
                    damageList.Add(new DamageInfo(attackable, node1, CalculateMeleeDamage(originNode.GetActiveObject() as IUnit, attackable, node1, out bool dummy)));
            }
            return damageList;
        }

        private void TryTriggerHurricaneAchievement()
        {
            // Only a Unit with one specific character id can earn the achievement.
            if (!(owner is Unit unit) || unit.CharacterId != "Party/Laura") return;
            int enemiesHit = 0;
            foreach (var node in attackList)
            {
                if (node.GetActiveObject() != null && node.GetActiveObject() is AIUnit ai && owner.IsEnemyTo(ai))
                    enemiesHit++;
            }
            // Hitting three or more hostile AIUnits in one strike triggers the achievement.
            if (enemiesHit >= 3)
                AchievementManager.Trigger(AchievementId.Hurricane);
        }
    }
}
