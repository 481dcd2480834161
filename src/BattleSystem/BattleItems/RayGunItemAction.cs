/*
 * Extends the ranged attack so that the ray also damages everything on the line to the target. The
 * main target is resolved by the base path with targetDamage. Every attackable node on the line
 * between owner and target then takes effectDamage through the same cover and Lucky steps. The
 * shared Damage field is switched between the two values around these steps.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class RayGunItemAction : RangeItemAction
    {
        /// <summary>
        /// Damage applied to each attackable on the line.
        /// </summary>
        private int effectDamage;
        /// <summary>
        /// Damage applied to the chosen target; it is kept separately because Damage is overwritten
        /// during resolution.
        /// </summary>
        private int targetDamage;

        public RayGunItemAction(int range, string alias, int damage, int effectDamage, IUnit owner, int totalAttacks, ItemAnimator.AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType, bool isTemporarily = false, GameObject prop = null) : base(range, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType, isTemporarily, prop)
        {
            this.effectDamage = effectDamage;
            this.targetDamage = damage;
        }

        public override void ApplyEffectsOnHit()
        {
            // Restores the target damage, because the previous OnBulletReachedPos left Damage at
            // effectDamage.
            Damage = targetDamage;
            base.ApplyEffectsOnHit();
        }

        protected override void OnBulletReachedPos()
        {
            base.OnBulletReachedPos();
            // Set after the base call, so the main target has already been resolved with
            // targetDamage.
            Damage = this.effectDamage;
            List<Node> hitNodes = GridSearches.GetNodesOnLine(owner.currentNode, target, (owner as Unit).getGrid(), true);
            // Only nodes holding an attackable object stay in the list.
            hitNodes.RemoveAll(p => p.GetActiveObject() == null || !(p.GetActiveObject() is IAttackable));
            foreach (Node hitNode in hitNodes)
            {
                int calculatedDamage = GetCalculatedHalfCoveredDamage(owner.currentNode, hitNode, true);
                SetLucky(ref calculatedDamage, hitNode, false);
                if (hitNode.GetActiveObject() != null)
                {
                    // Each extra hit adds one entry to the waiting system, so the attack finishes
                    // only after every reaction has reported back.
                    animationWaitingSystem.Started();
                    (hitNode.GetActiveObject() as IAttackable).TakeDamage(calculatedDamage, OnReactionFinished);
                    if (hitNode.GetActiveObject() is Unit target) ShowEffect(2, target.transform, (owner as Unit).transform);
                }
            }
        }

        /// <summary>
        /// Preview list: the target comes first at targetDamage, then every line node at
        /// effectDamage. Nodes with no attackable object still appear, with a null attackable.
        /// </summary>
        public override List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            List<DamageInfo> attackList = new List<DamageInfo>
            {
                new DamageInfo(targetNode.GetActiveObject() as IAttackable, targetNode, targetDamage)
            };
            List<Node> hitNodes = GridSearches.GetNodesOnLine(originNode, targetNode, null, true);
            foreach (Node node in hitNodes)
            {
                attackList.Add(new DamageInfo(node?.GetActiveObject() as IAttackable, node, effectDamage));
            }
            return attackList;
        }
    }
}
