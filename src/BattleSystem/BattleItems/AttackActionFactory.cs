/*
 * Builds the concrete attack action for an AttackActionType from one shared set of parameters.
 * Each case forwards only the arguments its constructor takes, in that constructor's own order, so
 * values such as effectDamage or prop are dropped for most types. WildStrikes and RingMelee map to
 * the same class, and any value without a case yields null.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.Core;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public static class AttackActionFactory
    {
        /// <summary>
        /// cooldownEffect reaches only Cripple, Stun, Taunt, HitAndPull, WarChant, HollyWater,
        /// Blessing, Hack, Detonation, Stink, CrippleAndStun, Clone, DiegoBuff1, DiegoBuff2,
        /// Fireball and Charge; effectDamage only BleedingMelee, LifestealMelee, RayGun and
        /// SwordElectric; prop only Stink and Fireball.
        /// </summary>
        public static AttackItemAction CreateAction(AttackActionType attackActionType, int range, int cooldownEffect,
            string alias, int damage, int effectDamage, IUnit owner, int totalAttacks, AnimationUnitSetup animationUnitSetup, 
            Inventory.WeaponItemType weaponItemType = Inventory.WeaponItemType.None, GameObject prop = null)
        {
            AttackItemAction attackAction;
            switch (attackActionType)
            {
                case AttackActionType.Melee:
                    // Argument order differs between constructors: here totalAttacks and
                    // animationUnitSetup come before owner, while Range puts owner first. Copy the
                    // order from the target constructor rather than from a neighbouring case.
                    attackAction = new MeleeItemAction(range, alias, damage, totalAttacks, animationUnitSetup, owner, weaponItemType);
                    break;
                case AttackActionType.Range:
                    attackAction = new RangeItemAction(range, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType);
                    break;
                case AttackActionType.CanRange:
                    // The leading false, null and 0 are fixed here rather than taken from the
                    // caller, and weaponItemType is not passed.
                    attackAction = new CanRangeItemAction(false, null, 0, range, alias, damage, owner, totalAttacks, animationUnitSetup);
                    break;
                case AttackActionType.Cripple:
                    // Cripple and CrippleAndStun take damage before range; since both are int, a
                    // swapped pair would still compile.
                    attackAction = new CrippleItemAction(damage, range, cooldownEffect, alias, totalAttacks, owner, animationUnitSetup, weaponItemType);
                    break;
                case AttackActionType.Stun:
                    // Stun takes no damage argument, so the caller's damage is ignored for this
                    // type.
                    attackAction = new StunItemAction(range, cooldownEffect, alias, owner, totalAttacks, animationUnitSetup, weaponItemType);
                    break;
                case AttackActionType.Push:
                    // The fixed false is passed for every Push action; CreateAction does not
                    // expose it as a parameter.
                    attackAction = new PushSmoothItemAttack(range, alias, damage, totalAttacks, animationUnitSetup, owner, false, weaponItemType);
                    break;
                case AttackActionType.Pull:
                    attackAction = new PullItemAttack(range, alias, damage, totalAttacks, owner, animationUnitSetup, weaponItemType);
                    break;
                case AttackActionType.Taunt:
                    // Taunt, WarChant and Clone receive neither damage nor weaponItemType.
                    attackAction = new TauntItemAttack(cooldownEffect, range, alias, totalAttacks, animationUnitSetup, owner);
                    break;
                case AttackActionType.Overwatch:
                    // Overwatch gets neither cooldownEffect nor weaponItemType.
                    attackAction = new OverwatchItemAttack(range, alias, damage, owner, totalAttacks, animationUnitSetup);
                    break;
                case AttackActionType.HitAndPull:
                    // HitAndPull takes cooldownEffect right after range, unlike Pull, which
                    // receives no cooldownEffect.
                    attackAction = new HitAndPullItemAttack(range, cooldownEffect, alias, damage, totalAttacks, animationUnitSetup, owner, weaponItemType);
                    break;
                case AttackActionType.WarChant:
                    attackAction = new WarChantItemAction(range, cooldownEffect, alias, totalAttacks, animationUnitSetup, owner);
                    break;
                case AttackActionType.RingMelee:
                    attackAction = new RingMeleeItemAction(range, alias, damage, totalAttacks, animationUnitSetup, weaponItemType, owner);
                    break;
                case AttackActionType.HollyWater:
                    attackAction = new HollyWaterItemAction(range, cooldownEffect, alias, totalAttacks, animationUnitSetup, weaponItemType, owner);
                    break;
                case AttackActionType.Blessing:
                    attackAction = new BlessingItemAction(range, cooldownEffect, alias, totalAttacks, animationUnitSetup, weaponItemType, owner);
                    break;
                case AttackActionType.Shotgun:
                    attackAction = new ShotgunItemAttack(range, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType);
                    break;
                
                case AttackActionType.Anathema:
                    // damage is passed in, but AnathemaItemAction.GetCalculatedDamage returns 0,
                    // so this value does not change its calculated damage.
                    attackAction = new AnathemaItemAction(range, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType);
                    break;

                case AttackActionType.DogMelee:
                    attackAction = new DogMeleeItemAction(range, alias, damage, totalAttacks, animationUnitSetup, owner);
                    break;
                case AttackActionType.BleedingMelee:
                    attackAction = new BleedingMeleeItemAction(range, alias, damage, effectDamage, totalAttacks, animationUnitSetup, owner, weaponItemType);
                    break;
                case AttackActionType.LifestealMelee:
                    attackAction = new LifestealItemAttack(range, alias, damage, effectDamage, 
                        totalAttacks, animationUnitSetup, owner, weaponItemType);
                    break;
                case AttackActionType.RayGun:
                    attackAction = new RayGunItemAction(range, alias, damage, effectDamage,  owner, totalAttacks, animationUnitSetup, weaponItemType);
                    break;
                case AttackActionType.UnderWaterMelee:
                    attackAction = new UnderWaterMeleeItemAction(range, alias, damage, totalAttacks,
                        animationUnitSetup, weaponItemType, owner);
                    break;
                
                case AttackActionType.Hack:
                    attackAction = new HackItemAction(range, cooldownEffect, alias, totalAttacks, animationUnitSetup, weaponItemType, owner);
                    break;
                case AttackActionType.Detonation:
                    attackAction = new DetonateAttack(range, cooldownEffect, alias, damage, owner, totalAttacks,
                        animationUnitSetup);
                    break;
                case AttackActionType.HitAndPush:
                    attackAction = new HitAndPushItemAttack(range, alias, damage, totalAttacks, animationUnitSetup, owner, weaponItemType);
                    break;
                case AttackActionType.Stink:
                    // prop is passed by name, as in the Fireball case.
                    attackAction = new StinkRangeItemAction(range, cooldownEffect, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType, prop: prop);
                    break;
                case AttackActionType.CrippleAndStun:
                    attackAction = new CrippleAndStunAction(damage, range, cooldownEffect, alias, totalAttacks, animationUnitSetup, weaponItemType, owner);
                    break;
                case AttackActionType.Clone:
                    attackAction = new CloneItemAction(range, cooldownEffect, alias,totalAttacks,
                        animationUnitSetup, owner );
                    break;
                case AttackActionType.BleedRange:
                    attackAction = new BleedingRangeItemAction(range, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType);
                    break;
                case AttackActionType.SwordElectric:
                    attackAction = new SwordItemAction(range, alias, damage, effectDamage, totalAttacks, animationUnitSetup, weaponItemType, owner);
                    break;
                case AttackActionType.DiegoBuff1:
                    attackAction = new DiegoBuff1ItemAttack(range, cooldownEffect, alias, totalAttacks, animationUnitSetup, weaponItemType, owner);
                    break;
                case AttackActionType.DiegoBuff2:
                    // damage is passed after weaponItemType here, a position no other case uses.
                    attackAction = new DiegoBuff2ItemAttack(range, cooldownEffect, alias, totalAttacks, animationUnitSetup, weaponItemType, damage, owner);
                    break;
                case AttackActionType.Fireball:
                    attackAction = new FireballItemAttack(range, cooldownEffect, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType, prop: prop);
                    break;
                case AttackActionType.WildStrikes:
                    // WildStrikes builds the same RingMeleeItemAction with the same arguments as
                    // RingMelee, so the two types produce identical actions.
                    attackAction = new RingMeleeItemAction(range, alias, damage, totalAttacks, 
                        animationUnitSetup, weaponItemType, owner);
                    break;
                case AttackActionType.Charge:
                    // Charge is the only case that does not pass range, so the caller's range has
                    // no effect on it.
                    attackAction = new ChargeItemAction(cooldownEffect, 
                        damage, alias, totalAttacks, animationUnitSetup, owner);
                    break;  
                
                default:
                    // Enum values without a case reach here, so callers must handle a null result.
                    attackAction = null;
                    break;
            }

            return attackAction;
        }
    }
}
