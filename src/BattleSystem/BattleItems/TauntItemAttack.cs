/*
 * Applies a taunt effect bound to the owner onto an enemy unit chosen with elevated sight reach,
 * once the owner's hit animation reaches its HitTarget event. Every target is reported with a
 * Taunt buff, and particles are spawned from the Name key whatever effect id is requested.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class TauntItemAttack : AttackItemAction
    {
        private string alias;
        
        public override string Name => alias;

        public TauntItemAttack(int cooldown, int range, string alias, int totalAtacks, AnimationUnitSetup animationUnitSetup, IUnit owner,bool isTemporarily = false) : base(range, totalAtacks, animationUnitSetup, owner, isTemporarily, false,cooldown, WeaponItemType.None)
        {
            searchType = GridSearchType.SightReachableElevated;
            this.alias = alias.Length > 0 ? alias : "Taunt";
        }

        public override void ApplyEffectsOnHit()
        {
            (target.GetActiveObject() as Unit).AddAttackActionEffect(new ActionEffectTaunt(_owner));
            animationWaitingSystem.Started();
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            IActiveObject activeObject = node.GetActiveObject();
            // Hostile objects that are not units are rejected, and an empty node fails the is
            // check before IsEnemyTo is reached.
            return activeObject is IUnit && activeObject.IsEnemyTo(owner);
        }
        
        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            List<BuffID> attackBuffs = base.GetAttackBuffs(targetUnit);
            // Taunt is added without the immunity check that the stun buffs use.
            attackBuffs.Add(BuffID.Taunt);
            return attackBuffs;
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // The handler removes itself on the first event of any kind, so the taunt is applied
            // only when that first event is HitTarget.
            _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            if (animationEvent == AnimationEvents.HitTarget)
                ApplyEffectsOnHit();
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            Unit unit = (Unit)owner;
            owner.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
        }

        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent,
            Transform origin)
        {
            // The id and origin arguments are ignored; the particle goes under parent with its
            // local position and rotation reset.
            GameObject particle = Object.Instantiate(VisualItemGenerator.Instance.GetParticle(Name), parent);
            particle.transform.localPosition = Vector3.zero;
            particle.transform.localEulerAngles = Vector3.zero;
        }
    }
}
