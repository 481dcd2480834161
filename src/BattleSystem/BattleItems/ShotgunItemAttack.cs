/*
 * Fires a point-blank spread shot: the chosen adjacent direction picks a fan of three nodes, and
 * each attackable in the fan is damaged and stunned. GetAffectedNodes must run before
 * ApplyEffectsOnHit, because it fills the affectedNodes list that the hit loop walks.
 * animationWaitingSystem.Started() is called before each TakeDamage, and CheckFinish raises
 * onActionFinished once that system reports finished. When nothing was hit, ApplyEffectsOnHit
 * raises onActionFinished itself.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class ShotgunItemAttack : RangeItemAction
    {
        /// <summary>
        /// Nodes of the most recently computed fan, rebuilt on each GetAffectedNodes call and null
        /// before the first one.
        /// </summary>
        private List<Node> affectedNodes;

        public ShotgunItemAttack(int range, string alias, int damage, IUnit owner, int totalAttacks, AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType, bool isTemporarily = false) : base(range, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType, isTemporarily)
        {
            this.alias = alias.Length > 0 ? alias : "Shotgun";
            // The range argument is passed to the base and then overwritten, so this action starts
            // with range 1 whatever value is given.
            this.range = 1;
        }
        
        protected override void StartItemAction(IUnit owner, Node nodeTarget)
        {
            Unit unit = (Unit)owner;
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
        }

        public override void ApplyEffectsOnHit()
        {
            bool isAttacking = false;


            // The unit on the clicked target takes the unmodified Damage and a one-turn stun
            // before the fan nodes are processed.
            if (target.GetActiveObject() is Unit unit)
            {
                isAttacking = true;
                animationWaitingSystem.Started();
                unit.TakeDamage(Damage, OnReactionFinished);
                ApplyEffect(_owner, target, new ActionEffectStun(1));
            }
            foreach (Node node in affectedNodes)
            {
                IActiveObject activeObject = node.GetActiveObject();
                // Fan damage is recomputed from the owner's node with half-cover rules, and
                // SetLucky may change it through the ref argument, so it can differ from Damage.
                int damage = GetCalculatedHalfCoveredDamage(_owner.currentNode, node, true);
                SetLucky(ref damage, node, false);
                if (activeObject is IAttackable attackable)
                {
                    isAttacking = true;
                    animationWaitingSystem.Started();
                    attackable.TakeDamage(damage, OnReactionFinished);
                    if (attackable is Unit unit1)
                    {
                        ShowEffect(2, unit1.transform, ((Unit)_owner).transform);
                    }

                    // The node is read again after damage, so the stun lands only if an object is
                    // still standing there.
                    if (node.GetActiveObject() != null)
                    {
                        if (node.GetActiveObject() is Unit unit2 && unit2 != null)
                        {
                            ShowEffect(2, unit2.transform, ((Unit)_owner).transform);
                        }
                        ApplyEffect(_owner, node, new ActionEffectStun(1));
                    }
                }
            }

            // With no TakeDamage call there is no reaction to wait for, so the action is finished
            // here.
            if (!isAttacking)
            {
                onActionFinished?.Invoke();
            }
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            return node != owner.currentNode;
        }

        public override List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            int i = 0;
            List<DamageInfo> damageInfo = new List<DamageInfo>();
            // Finds which of the origin's eight neighbour slots holds the target; if none does, i
            // stays 0 and the fan is built around slot 0.
            for (int j = 0; j < 8; j++)
            {
                if (originNode.NeighboursAll[j] != null && originNode.NeighboursAll[j].Equals(targetNode))
                {
                    i = j;
                }
            }

            (int row, int row1) = grid.FindNodeIndex(targetNode);
            // The fan consists of the grid's nodes for the target's index pair at direction i and
            // at the two directions next to it, each skipped when null.
            Node middle = grid.GetNode(row, row1, i);
            if (middle != null) damageInfo.Add(GetDamageInfo(originNode, middle));
            // C# % keeps the sign, so i = 0 gives -1 and the next line wraps it to 7; for i = 7
            // the tertiary index (7 + 1) % 8 wraps to 0.
            int index = (i - 1) % 8;
            if (index < 0) index += 8;
            Node secondary = grid.GetNode(row, row1, index);
            if (secondary != null) damageInfo.Add(GetDamageInfo(originNode, secondary));
            index = (i + 1) % 8;
            Node tertiary = grid.GetNode(row, row1, index);
            if (tertiary != null) damageInfo.Add(GetDamageInfo(originNode, tertiary));
            affectedNodes = new List<Node>();
            foreach (var info in damageInfo)
            {
                affectedNodes.Add(info.Node);
            }
            return damageInfo;
        }

        private DamageInfo GetDamageInfo(Node originNode, Node newNode)
        {
            return new DamageInfo(newNode.GetActiveObject() as IAttackable, newNode, GetCalculatedDamage(originNode,_owner,newNode.GetActiveObject() as IAttackable,true),GetAttackBuffs(newNode.GetActiveObject() as IUnit));
        }

        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            List<BuffID> attackBuffs = base.GetAttackBuffs(targetUnit);
            // A null target makes ?. yield null, so it also receives the Stun entry.
            if (targetUnit?.GetTraitByType<StunImmunity>() == null)
                attackBuffs.Add(BuffID.Stun);
            return attackBuffs;
        }

        public override bool CanBeExecutedOnEmptyTile(Node node)
        {
            return node != _owner.currentNode;
        }

        protected override void CheckFinish()
        {
            if (animationWaitingSystem.IsFinished)
            {
                onActionFinished?.Invoke();
            }
        }
    }
}
