/*
 * Melee attack that also makes the target bleed. StartItemAction plays the setup's clip, applies
 * ActionEffectBleeding to a unit target without BleedingImmunity and registers the animation with
 * the waiting system. GetAttackBuffs adds Bleeding for targets that can bleed, and a particle
 * fallback picks an effect by name when there is no weapon visual.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.AI.Core;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class BleedingMeleeItemAction : MeleeItemAction
    {
        private string alias;
        private int bleedingDamage;
        public override string Name => alias;

        int ownerOrientation = -1;

        public BleedingMeleeItemAction(int range, string alias, int damage, int bleedingDamage, int totalAttacks,
            AnimationUnitSetup animationUnitSetup, IUnit owner, WeaponItemType weaponItemType,
            bool isTemporarily = false, bool isEquiptable = false)
            : base(range, alias, damage, totalAttacks, animationUnitSetup, owner, weaponItemType, isTemporarily,
                isEquiptable)
        {
            this.bleedingDamage = bleedingDamage;
            // An empty alias falls back to "Stun", which Name then returns.
            this.alias = alias.Length > 0 ? alias : "Stun";
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            // Starts the wait count at 0 and registers the hit animation only after effects are
            // applied. The base finish hooks then complete the action.
            animationWaitingSystem.SetInitial(0);
            Unit unit = (Unit)owner;
            unit.GetAnimationController()
                .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
            if (node.GetActiveObject() is Unit target)
            {
                // An immune target receives no bleeding effect.
                if (target.GetTraitByType<BleedingImmunity>() != null)
                    return;
                ApplyEffect(owner, node, new ActionEffectBleeding(bleedingDamage));
            }

            animationWaitingSystem.Started();
        }
        
        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
            // Uses the target stored by StartAction. For id 2 the particle name is a fixed prefix,
            // with "Robot" appended for robot AI targets, followed by Name. Other ids use Name
            // alone.
            string name = "Josephine";
            if (target.GetActiveObject() is AIUnit aiUnit)
            {
                if (aiUnit.IsRobot || aiUnit.IsSpecificType(DecisionTreeType.RobotAI))
                    name += "Robot";
            }
            GameObject particle = VisualItemGenerator.Instance.GetParticle(id == 2 ? name + Name : Name);
            if (particle == null)
                return;
            // The effect is spawned under parent at zero local position and rotation. A missing
            // particle name spawns nothing.
            GameObject effect = Object.Instantiate(particle, parent);
            effect.transform.localPosition = Vector3.zero;
            effect.transform.localEulerAngles = Vector3.zero;
        }

        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            List<BuffID> buffs = base.GetAttackBuffs(targetUnit);
            // Bleeding is listed as an attack buff according to CanBleed.
            if (CanBleed(targetUnit))
                buffs.Add(BuffID.Bleeding);
            return buffs;
        }
    }
}
