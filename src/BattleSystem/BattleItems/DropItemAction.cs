/*
 * Drops the shield prop held as the visual item. ExecuteAction subscribes to animation events,
 * marks the node's occupant with its attacker, stores the action parameters and starts the item
 * action. The start plays the override animation, records the owner's orientation and sets the
 * shield on the ground. The HitTarget event then finishes the action after a 0.1 s delay.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class DropItemAction : AttackItemAction
    {
        private string name;
        public override string Name => name;
        private int ownerOrientation = -1;

        /// <summary>
        /// The base receives range 0, -1 attacks and a null owner; the owner is supplied later
        /// through ExecuteAction.
        /// </summary>
        public DropItemAction(VisuaItemObject visualItem, string name, AnimationUnitSetup animationUnitSetup
                           ) : base(0, -1, animationUnitSetup,null,false,true,0
            , WeaponItemType.None)
        {
            this.name = name.Length > 0 ? name : "Drop"; 
            // visualItem must carry a ShieldProp component, which StartItemAction reads.
            this.visualItem = visualItem;
            WithoutTarget = true;

        }

       
        public override void ApplyEffectsOnHit()
        {
            (owner as Unit).StartCoroutine(FinishAttack());

        }

        IEnumerator FinishAttack()
        {
            // After a 0.1 s delay onActionFinished is invoked, and nothing happens if no callback
            // was stored.
            yield return new WaitForSeconds(0.1f);
            onActionFinished?.Invoke();
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            return true;
        }
       

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // Unlike the other actions, this handler unsubscribes on the first event of any kind.
            // If that first event is not HitTarget, the action stops listening without ever
            // finishing.
            owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            if (animationEvent == AnimationEvents.HitTarget)
            {
                ApplyEffectsOnHit();
                return;
            }
           
        }
        protected override void StartItemAction(IUnit owner, Node node)
        {
            owner.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            ownerOrientation = owner.GetCurrentOrientation();
            owner.GetAnimationController().HitActionDefault();
            visualItem.GetComponent<ShieldProp>().SetOnGround();
        }

        public override void ExecuteAction(IUnit owner, Node node, Action onFinish)
        {
            // The subscription is made before the animation starts, so the HitTarget event cannot
            // be missed.
            owner.GetAnimationEventReceiver().AnimationEvent +=OnAnimationEventReceived;
            var attackable = node.GetActiveObject();
            // The occupant of the node, if any, has its Attacker set to the owner.
            if (attackable != null) attackable.Attacker = owner;
            SetActionParameters(owner, node, onFinish);
            StartItemAction(owner, node);
        }

        /// <summary>
        /// Left empty, so selecting or deselecting this action has no visible effect.
        /// </summary>
        public override void SetSelected(Unit owner, bool isSelected)
        {
             
        }
        
        
    }
}
