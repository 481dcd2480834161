/*
 * Plays a gas-pouring animation for an AI unit and drives a JerryCan from that animation's events.
 * Evaluate records the can's world position and rotation, swaps in the pour-gas clip, starts it
 * and subscribes to the unit's animation events. AnimationStarted attaches the can to the
 * right-hand equip point, FireProjectile starts pouring and ChangedWeapon stops it. HitTarget
 * unsubscribes, skips the turn and puts the can back.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.VisualProps;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class PourGasResult : DecisionResult
    {
        private AIUnit client;
        private JerryCan jerryCan;
        private Vector3 startPos, startEulers;
        
        public PourGasResult(JerryCan jerryCan)
        {
            this.jerryCan = jerryCan;
        }
        
        public override void Evaluate(AIUnit client)
        {
            this.client = client;
            // Recorded before the can is re-parented, so the HitTarget handling can restore it
            // afterwards.
            startPos = jerryCan.transform.position;
            startEulers = jerryCan.transform.eulerAngles;
            client.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PurGas));
            client.GetAnimationController().HitActionDefault();
            client.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
        }
        
        private void OnAnimationEventReceived(AnimationEvents obj)
        {
            if (obj == AnimationEvents.HitTarget)
            {
                // Unsubscribing here stops later events from this receiver from reaching this
                // instance.
                client.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                client.SkipTurn();
                jerryCan.transform.SetParent(null);
                jerryCan.transform.position = startPos;
                // After SetParent(null), local Euler angles equal world ones, so setting the saved
                // world angles here restores the original rotation.
                jerryCan.transform.localEulerAngles = startEulers;
            }
            if (obj == AnimationEvents.FireProjectile)
            {
                jerryCan.PourGas();
            }
            if (obj == AnimationEvents.ChangedWeapon)
            {
                jerryCan.StopPouringGas();
            }
            if (obj == AnimationEvents.AnimationStarted)
            {
                var parent = client.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand);
                jerryCan.transform.SetParent(parent);
                // Zeroed local position and rotation line the can up exactly with the hand's equip
                // transform.
                jerryCan.transform.localPosition = Vector3.zero;
                jerryCan.transform.localEulerAngles = Vector3.zero;
            }
        }
    }
}
