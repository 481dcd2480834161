/*
 * A melee attack that carries a visual item object supplied by the caller, and stays in the
 * inventory after use. When it is selected, it swaps the owner's idle and walk animations for the
 * item's empty-hands overrides. The idle and walk animations are checked separately, and either
 * one falls back to the basic animation when the item has none.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class MeleItemAttackWithObject : MeleeItemAction
    {
        public MeleItemAttackWithObject(VisuaItemObject visuaItemObject, int range, string alias, int damage, int totalAttacks,
            AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType,
            IUnit owner, bool isTemporarily = false, bool isEquiptable = false) : base(range, alias, damage, totalAttacks,
                animationUnitSetup, owner, weaponItemType, isTemporarily, isEquiptable)
        {
            // The base constructor has already set visualItem from VisualItemGenerator, so this
            // assignment replaces it with the object passed in.
            visualItem = visuaItemObject;
        }
        public override void OnAttackRemoved() { }
        public override void SetSelected(Unit owner, bool isSelected)
        {
            // With a null owner the null-conditional calls do nothing. With a null visual item the
            // owner is reset to basic idle and walk.
            if (visualItem == null || owner == null)
            {
                owner?.UnitAnimatorBaseController.SetBasicIdle();
                owner?.UnitAnimatorBaseController.SetBasicWalk();
                return;
            }

            VisuaItemObject visualObject = visualItem;

            AnimatorOverrideParameters idle = visualObject.GetAnimation(AnimationIndex.EmptyHandsIdle);
            if (idle != null)
            {
                owner.GetAnimationController().OverrideAnimation(idle);
            }
            else
            {
                owner.UnitAnimatorBaseController.SetBasicIdle();
            }

            AnimatorOverrideParameters walk = visualObject.GetAnimation(AnimationIndex.EmptyHandsWalk);
            if (walk != null)
            {
                owner.GetAnimationController().OverrideAnimation(walk);
            }
            else
            {
                owner.UnitAnimatorBaseController.SetBasicWalk();
            }
        }
        /// <summary>
        /// Returning false keeps this attack in the inventory after it is used.
        /// </summary>
        public override bool ShouldRemoveAfterUse() => false;
    }
}
