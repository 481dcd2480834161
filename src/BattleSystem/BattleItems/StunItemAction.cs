/*
 * Performs a sight-based stun attack: the owner plays its hit animation, and on the HitTarget
 * animation event the target unit takes 1 damage, or 2 from behind. It is also stunned for one
 * turn unless it has StunImmunity. Targets must be attackable enemies, and a difference in tile
 * level blocks the attack in most combinations. Particles are looked up by Name, so the alias also
 * selects which effects appear.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class StunItemAction : AttackItemAction
    {
        /// <summary>
        /// Returned by Name and used as the particle key; an empty constructor alias becomes
        /// "Stun".
        /// </summary>
        private string alias;
        private GameObject startedVisualEffect;

        public StunItemAction(int range, int effectCooldown, string alias, IUnit owner, int totalAttacks, AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType) : base(range, totalAttacks, animationUnitSetup, owner, false,false,effectCooldown, weaponItemType)
        {
            searchType = GridSearchType.SightReachable;
            this.alias = alias.Length > 0 ? alias : "Stun";
            visualItem = VisualItemGenerator.Instance.Get(animationUnitSetup.visualItemType);
        }

        public override string Name => alias;

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            if (owner.currentNode.tileLevel != node.tileLevel)
            {
                // && binds tighter than ||, so across levels the attack is blocked when either
                // node is Elevated, or when a Flat owner targets an unflooded Sunken node. A Flat
                // owner can still hit a flooded Sunken node, and a Sunken owner can hit a Flat
                // one.
                if (owner.currentNode.tileLevel == TileLevel.Elevated || node.tileLevel == TileLevel.Elevated || (owner.currentNode.tileLevel == TileLevel.Flat && node.tileLevel == TileLevel.Sunken) && !node.TileCharacteristics.flooded)
                {
                    return false;
                }
            }

            if (node.GetActiveObject() != null && node.GetActiveObject().IsEnemyTo(owner) && node.GetActiveObject() is IAttackable)
            {
                return true;
            }

            return false;
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent != AnimationEvents.HitTarget)
            {
                return;
            }

            // Unsubscribes before applying, so the hit runs once per attack even if further
            // HitTarget events arrive.
            _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            ApplyEffectsOnHit();
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            // Clearing the cached start particle lets each new attack spawn its own start effect.
            startedVisualEffect = null;
            target = node;
            Unit unit = (Unit)owner;
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(
                AnimationSetup.animationClipType));
            // start attack
            unit.GetAnimationController().HitActionDefault();
            animationWaitingSystem.Started();
        }

        public override void ApplyEffectsOnHit()
        {
            // A target that is not a unit gets neither damage nor stun.
            if (target.GetActiveObject() is not Unit unit)
            {
                return;
            }
            unit.TakeDamage(GetCalculatedDamage(_owner.currentNode, _owner,unit, false), OnReactionFinished);
            animationWaitingSystem.Started();
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
            if (unit.GetTraitByType<StunImmunity>() == null)
                ApplyEffect(_owner, target, new ActionEffectStun(1));
            ShowEffect(1, (_owner as Unit)?.transform);
            ShowEffect(2, unit.transform);
        }
        
        public override int GetCalculatedDamage(Node originNode, IUnit attacker, IAttackable target, bool isEstimate)
        {
            // originNode and isEstimate are ignored; the result depends only on IsFromBehind from
            // the attacker's current node, so a hit from behind deals 2 and any other hit deals 1.
            if (!IsFromBehind(attacker.currentNode, target, target.CurrentNode))
            {
                return 1;
            }
            return 2;
        }

        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            List<BuffID> attackBuffs = base.GetAttackBuffs(targetUnit);
            if (targetUnit?.GetTraitByType<StunImmunity>() == null)
                attackBuffs.Add(BuffID.Stun);
            return attackBuffs;
        }
        
        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent,
            Transform origin)
        {
            if (id == 1)
            {
                // Id 1 is the start effect, attached to the owner at its origin; the null check
                // keeps it from spawning twice within one attack.
                if (startedVisualEffect == null)
                {
                    GameObject particle = VisualItemGenerator.Instance.GetParticle(Name);
                    if (particle != null)
                    {
                        GameObject particleObj = Object.Instantiate(particle);
                        particleObj.transform.SetParent(((Unit)_owner).transform);
                        particleObj.transform.localPosition = Vector3.zero;
                        particleObj.transform.localEulerAngles = Vector3.zero;
                        startedVisualEffect = particleObj;
                    }
                }
            }
            
            if (id == 2)
            {
                // Id 2 is the hit effect, keyed by Name plus " Hit", placed under parent and
                // turned to face the owner.
                GameObject particle = VisualItemGenerator.Instance.GetParticle(Name + " Hit");
                if (particle != null)
                {
                    GameObject particleObj = Object.Instantiate(particle);
                    particleObj.transform.SetParent(parent.transform);
                    particleObj.transform.localPosition = Vector3.zero;
                    particleObj.transform.localEulerAngles = Vector3.zero;
                    particleObj.transform.LookAt(((Unit)_owner).transform, Vector3.up);
                }
            }
        }
    }
}
