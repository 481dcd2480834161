/*
 * A melee attack that damages the occupant of the target node on hit. It then switches that unit's
 * animation controller to a dog-attack reaction clip and then to a death-by-dog clip.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class DogMeleeItemAction : MeleeItemAction
    {
        private string name;
        public override string Name => name;
        private int ownerOrientation = -1;

        public DogMeleeItemAction(int range, string name, int damage, int  totalAttacks,
            AnimationUnitSetup animationUnitSetup, IUnit owner, bool isTemporarily =false, bool isEquiptable=false) : base(range, name,
            damage, totalAttacks, animationUnitSetup, owner,WeaponItemType.None, isTemporarily, isEquiptable)
        {
            // An empty name falls back to "DogMelee".
            this.name = name.Length > 0 ? name : "DogMelee";
        }

       
        public override void ApplyEffectsOnHit()
        {

            // The target tile must hold an IUnit, because unit is dereferenced right after the
            // damage is applied. Both clip overrides are sent in order: ReactToDogAttack, then
            // DeathByDog.
            var attackable = target?.GetActiveObject() as IAttackable;
            var unit = attackable as IUnit;
            TakeDamage(attackable,target,true);
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ReactToDogAttack));
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.DeathByDog));
                    
        }
    }
}
