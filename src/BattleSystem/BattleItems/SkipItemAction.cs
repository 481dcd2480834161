/*
 * Provides a no-op turn action, optionally marked as defending, that needs no target and does
 * nothing on start, hit or animation events. Its only behaviour is SetSelected, which swaps the
 * owner's idle and walk animations depending on whether a visual item exists and whether the
 * action is selected.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class SkipItemAction : AttackItemAction
    {
        private bool isDefend;

        public SkipItemAction() : base(0, -1, null, null, false, false, 0, WeaponItemType.None)
        {
            // Base receives range 0 and no animation setup or owner; these two flags let the
            // action run without choosing a target.
            Overtaken = true;
            WithoutTarget = true;
        }
        
        /// <summary>
        /// Returns the same instance so it can be chained after construction; the flag changes both
        /// Name and whether SetSelected resets animations.
        /// </summary>
        public SkipItemAction WithDefend(bool defend)
        {
            isDefend = defend;
            return this;
        }
        
        public override string Name => isDefend ? "SkipDefend" : "Skip";

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            return true;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
        }

        public override void ApplyEffectsOnHit()
        {
        }
        
        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
        }

        public override void SetSelected(Unit owner, bool isSelected)
        {
            if (owner == null)
            {
                return;
            }
            

            // With a visual item, the item is shown only while selected and attached to the
            // right-hand equip point. Idle and walk each use the item's empty-hands override when
            // one exists and the action is selected, and fall back to the basic animation
            // otherwise.
            if (visualItem != null)
            {
                visualItem.gameObject.SetActive(isSelected);
                visualItem.transform.SetParent(owner.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand), false);
                visualItem.transform.localPosition = Vector3.zero;
                VisuaItemObject visuaItemObject = visualItem.GetComponent<VisuaItemObject>();
                
                AnimatorOverrideParameters animation = visuaItemObject.GetAnimation(AnimationIndex.EmptyHandsIdle);
                if (animation == null || !isSelected)
                {
                    owner.UnitAnimatorBaseController.SetBasicIdle();
                }
                else
                {
                    owner.GetAnimationController().OverrideAnimation(animation);
                }
                
                AnimatorOverrideParameters animationWalk = visuaItemObject.GetAnimation(AnimationIndex.EmptyHandsWalk);
                if (animationWalk == null || !isSelected)
                {
                    owner.UnitAnimatorBaseController.SetBasicWalk();
                }
                else
                {
                    owner.GetAnimationController().OverrideAnimation(animationWalk);
                }
            }
            else
            {
                // Without a visual item, basic animations are restored only for a unit that is
                // neither swimming nor defending; the current animations of those units are left
                // untouched.
                if (!owner.Swimming && !isDefend)
                {
                    owner.UnitAnimatorBaseController.SetBasicIdle();
                    owner.UnitAnimatorBaseController.SetBasicWalk();
                }
            }
        }
    }
}
