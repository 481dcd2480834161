using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    /// <summary>
    /// Damages an enemy target that can be attacked and applies a one-turn cripple and a one-turn
    /// stun, each unless the unit has the matching immunity trait. The stun is also blocked by some
    /// differences in tile level between attacker and target. The cast starts when the owner's
    /// HitTarget event arrives. Particle id 1 is a start effect attached to the owner, and id 2 is
    /// a hit effect on the target that faces the owner.
    /// </summary>
    public class CrippleAndStunAction : AttackItemAction
    {
        private string alias;
        /// <summary>
        /// Both the cripple and the stun last exactly one turn.
        /// </summary>
        private const int FIXED_TURN_COUNT = 1;
        /// <summary>
        /// Limits the start particle to one per use; StartItemAction clears it at the beginning of
        /// each use.
        /// </summary>
        private GameObject startedVisualEffect;
        public override string Name => alias;

        public CrippleAndStunAction(int damage, int range, int cooldown, string alias, int totalAttacks,
            AnimationUnitSetup animationUnitSetup, Inventory.WeaponItemType weaponItemType, IUnit owner)
            : base(range, totalAttacks, animationUnitSetup, owner, false, false, cooldown, weaponItemType)
        {
            searchType = GridSearchType.SightReachable;
            this.alias = alias.Length > 0 ? alias : "CrippleAndStun";
            Damage = damage;
            visualItem = VisualItemGenerator.Instance.Get(animationUnitSetup.visualItemType);
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // The target must be an enemy and attackable.
            return (node.GetActiveObject()?.IsEnemyTo(owner) ?? false) && node.GetActiveObject() is IAttackable;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            startedVisualEffect = null;
            Unit unit = owner as Unit;
            unit.GetAnimationController()
                .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
            // A unit target counts two completions and any other attackable counts one, because
            // only units get the hit particle and the effects.
            animationWaitingSystem.SetInitial((node.GetActiveObject() is Unit) ? 2 : 1);
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
        }

        public override void ApplyEffectsOnHit()
        {
            (target.GetActiveObject() as IAttackable).TakeDamage(Damage, OnReactionFinished);
            var unit = target.GetActiveObject() as Unit;
            if (unit != null)
            {
                if (unit.GetTraitByType<CrippleImmunity>() == null)
                {
                    ApplyEffect(_owner, target, new CrippleActionEffect(FIXED_TURN_COUNT));
                }
            }

            bool canApplyStun = true;

            // On equal tile levels the stun always applies. On different levels it is blocked if
            // either side is Elevated, or if the attacker's level is 0 and the target stands on a
            // Sunken tile that is not flooded. Example: from level 0 onto a dry Sunken tile there
            // is no stun; onto a flooded one the stun applies.
            if (_owner.currentNode.tileLevel != target.tileLevel)
            {
                if (_owner.currentNode.tileLevel == TileLevel.Elevated || target.tileLevel == TileLevel.Elevated ||
                    ((int)_owner.currentNode.tileLevel == 0 && target.tileLevel == TileLevel.Sunken &&
                     !target.TileCharacteristics.flooded))
                {
                    canApplyStun = false;
                }
            }

            if (canApplyStun && unit != null)
            {
                if (unit.GetTraitByType<StunImmunity>() == null)
                {
                    ApplyEffect(_owner, target, new ActionEffectStun(FIXED_TURN_COUNT));
                }
            }

            // The hit particle uses id 2, which ShowParticlesWithoutVisualObject parents to the
            // target.
            if (target.GetActiveObject() is Unit)
            {
                ShowEffect(2, (target.GetActiveObject() as Unit).transform, null);
            }
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }

        /// <summary>
        /// Adds Stun and Cripple unless the target has the matching immunity. A null target yields
        /// null, which equals null, so it lists both.
        /// </summary>
        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            List<BuffID> buffs = base.GetAttackBuffs(targetUnit);
            if (targetUnit?.GetTraitByType<StunImmunity>() == null)
            {
                buffs.Add(BuffID.Stun);
            }
            if (targetUnit?.GetTraitByType<CrippleImmunity>() == null)
            {
                buffs.Add(BuffID.Cripple);
            }

            return buffs;
        }

        /// <summary>
        /// Particles are looked up by Name, and by Name plus " Hit"; a missing particle is skipped
        /// silently.
        /// </summary>
        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
            if (id == 1 && startedVisualEffect == null)
            {
                var particle = VisualItemGenerator.Instance.GetParticle(Name);
                if (particle != null)
                {
                    var vfx =  UnityEngine.Object.Instantiate(particle);
                    vfx.transform.SetParent((_owner as Unit).transform);
                    vfx.transform.localPosition = Vector3.zero;
                    vfx.transform.localEulerAngles = Vector3.zero;
                    startedVisualEffect = vfx;
                }
            }
            if (id == 2)
            {
                var particle = VisualItemGenerator.Instance.GetParticle(Name + " Hit");
                if (particle != null)
                {
                    var vfx = UnityEngine.Object.Instantiate(particle);
                    vfx.transform.SetParent(parent);
                    vfx.transform.localPosition = Vector3.zero;
                    vfx.transform.localEulerAngles = Vector3.zero;
                    // The hit effect is turned to face the attacking unit.
                    vfx.transform.LookAt((_owner as Unit).transform, Vector3.up);
                }
            }
        }
    }
}
