/*
 * Ranged attack that also makes its target bleed. The preview buff list gains Bleeding for targets
 * that pass CanBleed. On hit, the code branches on what occupies the target node: a locked tesla
 * coil is activated, a gate takes flat damage, and a multi-tile prop goes to the shared handler.
 * Anything else takes cover-adjusted damage, and a unit also gets a bleeding effect, particles and
 * a sound.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class BleedingRangeItemAction: RangeItemAction
    {
        /// <summary>
        /// Strength passed to every ActionEffectBleeding this action applies; nothing in this class
        /// changes it from 1.
        /// </summary>
        private int effectDamage = 1;

        public BleedingRangeItemAction(int range, string alias, int damage, IUnit owner, int totalAttacks, AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType, bool isTemporarily = false, GameObject prop = null, int cooldown = 0, bool shouldClear = false) 
                : base(range, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType, isTemporarily, prop, cooldown, shouldClear)
        {
            this.alias = alias;
        }

        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            List<BuffID> res = base.GetAttackBuffs(targetUnit);

            // Bleeding is added to the preview buffs only when CanBleed returns true for
            // the target; the hit itself applies bleeding to any unit regardless of this check.
            if (CanBleed(targetUnit)) {
                res.Add(BuffID.Bleeding);
            }

            return res;
        }

        public override void ApplyEffectsOnHit()
        {
            // A locked tesla coil is only activated and takes no damage; the attack ends through
            // the FinishAttack coroutine.
            LockedTeslaCoil lockedTeslaCoil = target?.GetActiveObject() as LockedTeslaCoil;
            if (lockedTeslaCoil != null) {
                lockedTeslaCoil.Activate();
                (_owner as Unit).StartCoroutine(FinishAttack());
                return;
            }

            // Gates take the raw Damage value, so cover and the Lucky adjustment below do not
            // apply to them.
            IActiveObject ato = target?.GetActiveObject();
            if (ato is GateProp || ato is GatePropElement) {
                (target.GetActiveObject() as IAttackable).TakeDamage(Damage);
                (_owner as Unit).StartCoroutine(FinishAttack());
                return;
            }

            // Multi-tile props return at once without starting FinishAttack here.
            MultipleTileProp multipleTilesProp = target.GetActiveObject() as MultipleTileProp;
            if (multipleTilesProp != null) {
                ActionOnMultipleTileProp(multipleTilesProp);
                return;
            }

            // Only this path adjusts damage for half cover and then for the target's Lucky trait,
            // in that order.
            int calculatedDamage = GetCalculatedHalfCoveredDamage(_owner.currentNode, target, true);
            SetLucky(ref calculatedDamage, target);

            // Here the attack's end is handed to TakeDamage through the OnReactionFinished
            // callback rather than to the FinishAttack coroutine.
            if (target.GetActiveObject() != null) {
                (target.GetActiveObject() as IAttackable).TakeDamage(calculatedDamage, OnReactionFinished);
                // Particles, the bleeding effect and the sound are applied only when the occupant
                // is a Unit; damaged props get none of them.
                if (target.GetActiveObject() is Unit unit) {
                    ShowEffect(2, unit.transform, (_owner as Unit).transform);
                    ApplyEffect(_owner, target, new ActionEffectBleeding(effectDamage));
                    ItemSoundPool.PlaySound("EffectBleeding", target.GridTile.transform);
                }
            }
        }
    }
}
