/*
 * Gives a unit a temporary overwatch attack when the unit activates this prop. Activate removes
 * the unit's current attack action, plays the pickup animation and listens for animation events.
 * When the HitTarget event arrives, the handler unsubscribes and adds an OverwatchItemAttack built
 * from this prop's damage and range. The caller's completion callback runs only after that.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;
using ItemAnimatorController = VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator.ItemAnimatorController;
using AnimationClipType = VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator.AnimationClipType;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class OverwatchProp : Prop, IActivate
    {
        public Action OnPickedUp { get; set; }
        
        [SerializeField]
        private int damage;
        [SerializeField]
        private int range;
        [SerializeField]
        private BattleItems.ItemAnimator.AnimationUnitSetup animationUnitSetup;
        
        /// <summary>
        /// Activator id reported through ActivatorsIdTypes, so only an activator with this id type
        /// triggers the prop.
        /// </summary>
        public const string ACTIVATOR_ID_OVERWATCH = "Overwatch";
        
        private IUnit unit;
        private Action onFinished;

        public void Activate(Node node, Node node2, Action onFinished)
        {
            this.onFinished = onFinished;
            // A node holding no IUnit makes the cast null, and the call below then throws.
            unit = node.GetActiveObject() as IUnit;
            
            unit!.RemoveCurrentAttackAction(() =>
            {
                unit.GetAnimationController().OverrideAnimation(
                    ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupCan));
                
                unit.GetAnimationController().HitActionDefault();
                unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
            });
        }
        
        /// <summary>
        /// Events other than HitTarget leave the subscription in place, so the handler keeps
        /// listening until the hit frame arrives.
        /// </summary>
        private void OnAnimationEventReceived(AnimationEvents obj)
        {
            if (obj == AnimationEvents.HitTarget)
            {
                unit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }

        private void ApplyEffectsOnHit()
        {
          
            // Damage and range are read at hit time, so values set through SetDamageAndRange
            // before the hit are the ones used.
            unit.AddTemporaryAttackaction(new OverwatchItemAttack(range,"overwatch", damage, unit, 1, animationUnitSetup, 
                true));
            
            onFinished?.Invoke();
            
        }
        
        public bool IsPossibleToMove(Node requiredNode)
        {
            return true;
        }

        public List<string> ActivatorsIdTypes => new List<string>() { ACTIVATOR_ID_OVERWATCH };
        public Node CurrentNode => currentNode;

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return new List<TilePropsUi>();
        }
        public int Damage => damage;

        public bool CanShareSpace => true;
        
        public bool ApplyOnActivate => false;
      
        /// <summary>
        /// Overwrites the serialized damage and range.
        /// </summary>
        public void SetDamageAndRange(int damage, int range)
        {
            this.damage = damage;
            this.range = range;
        }

    }
}
