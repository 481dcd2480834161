/*
 * Puts an Anathema effect on an enemy unit instead of dealing damage. StartItemAction plays the
 * owner's overridden hit animation and arms the animation waiting system. When the HitTarget
 * animation event arrives, OnAnimationEventReceived unsubscribes itself and calls
 * ApplyEffectsOnHit, which applies the effect and spawns particles on both the owner and the
 * target.
 */
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class AnathemaItemAction: RangeItemAction
    {
        public AnathemaItemAction(int range, string alias, int damage, IUnit owner, int totalAttacks,
            AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType, bool isTemporarily = false):
            base(range, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType, isTemporarily)
        {
            // An empty alias falls back to "Anathema"; since Name returns alias, this is also the
            // key for the owner-side particle in ShowParticlesWithoutVisualObject.
            this.alias = alias.Length > 0 ? alias : "Anathema";

        }
        public override string Name { get => alias; }
        
        public override void ApplyEffectsOnHit()
        {
            // Assumes the node still holds a Unit, as CanExecuteOnTarget required when the target
            // was chosen.
            var target = this.target.GetActiveObject() as Unit;
            ApplyEffect(target, null, new ActionEffectAnathema(2));
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
            
            // Ids 1 and 2 match the two branches of ShowParticlesWithoutVisualObject: 1 is shown
            // on the owner, 2 on the target.
            ShowEffect(1, (_owner as Unit).transform);
            ShowEffect(2, target.transform);
        }
        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // Casting to Unit rejects any active object that is not a Unit, so only enemy units
            // qualify; empty nodes return false.
            IUnit target = node.GetActiveObject() as Unit;
            if (target != null)
                return node.GetActiveObject()?.IsEnemyTo(owner) ?? false;
            
            return false;
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                // Unsubscribing before applying means a later HitTarget event does not apply the
                // effect twice; any other event leaves the subscription in place.
                _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }   
        }

        public override System.Collections.Generic.List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            var buffList = base.GetAttackBuffs(targetUnit);
            buffList.Add(BuffID.Anthena);
            return buffList;
        }

        public override int GetCalculatedDamage(Node originNode, IUnit owner, IAttackable attackabletarget, bool isEstimate)
        {
            // Always 0, for estimates too, so the damage passed to the constructor never reaches
            // this calculation.
            return 0;
        }
        
        protected override void StartItemAction(IUnit owner, Node node)
        { 
            // Despite its name, targetUnit holds the acting owner, and owner must be a Unit for
            // the cast to succeed.
            Unit targetUnit = (Unit)owner;
            
            targetUnit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(this.AnimationSetup.animationClipType));
            targetUnit.GetAnimationController().HitActionDefault();
            animationWaitingSystem.SetInitial(2);
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
        }

        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
            // Any id other than 1 or 2 spawns nothing; both branches zero the local position and
            // rotation so the particle sits on the parent's origin.
            if(id == 1)
            {
                GameObject particle1 =
                    GameObject.Instantiate(VisualItemGenerator.Instance.GetParticle(Name), parent);
                
                particle1.transform.localPosition = Vector3.zero;
                particle1.transform.localEulerAngles = Vector3.zero;
            }
            else if (id == 2)
            {
                GameObject particle1 =
                    GameObject.Instantiate(VisualItemGenerator.Instance.GetParticle("BuffDamage"), parent);
                
                particle1.transform.localPosition = Vector3.zero;
                particle1.transform.localEulerAngles = Vector3.zero;
          
            }
        }
    }
}
