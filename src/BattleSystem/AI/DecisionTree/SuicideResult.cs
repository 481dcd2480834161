/*
 * Plays out an AI unit's death with a jerry can. Evaluate empties the unit's action and movement
 * points, swaps in two animation clips, triggers the hit reaction and subscribes to the unit's
 * animation events. Each later event then drives one step: attaching the can to a hand, pouring
 * and stopping gas, detaching the can, moving the can's fire onto the unit and exploding it,
 * setting a Dialogue System variable, and finally skipping the unit's turn.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.VisualProps;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class SuicideResult : DecisionResult
    {
        /// <summary>
        /// Assigned in Evaluate before the handler is subscribed, because OnAnimationEventReceived
        /// dereferences it on every event.
        /// </summary>
        AIUnit client;

        JerryCan jerryCan;

        public SuicideResult(JerryCan jerryCan)
        {
            this.jerryCan = jerryCan;
        }

        public override void Evaluate(AIUnit client)
        {
            client.RemoveActionPoints();
            client.RemoveMovementPoints();
            this.client = client;
            client.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.LightGas));
            client.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.DeathOnStomach));
            client.GetAnimationController().HitReaction();
            client.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
        }

        private void OnAnimationEventReceived(AnimationEvents obj)
        {
            // Each check tests a distinct enum value, so at most one block runs per event; Dead is
            // where the unit's turn is passed on through SkipTurn.
            if(obj == AnimationEvents.Dead)
            {
                client.SkipTurn();
            }

            if (obj == AnimationEvents.HitTarget)
            {
                client.GetAnimationController().SetDead();
                // The fire object is reparented to the unit with zeroed local position and
                // rotation, so it sits at the unit's origin before it is activated.
                jerryCan.fire.transform.SetParent(client.transform);
                jerryCan.fire.transform.localPosition = Vector3.zero;
                jerryCan.fire.transform.localEulerAngles = Vector3.zero;
                jerryCan.fire.gameObject.SetActive(true);
                jerryCan.Explode();
                PixelCrushers.DialogueSystem.DialogueLua.SetVariable("SuicidalBurning", true);
            }
            if (obj == AnimationEvents.RemoveItemFromHands)
            {
                jerryCan.transform.SetParent(null);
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
                Transform leftHand = client.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand);
                jerryCan.transform.SetParent(leftHand);
                jerryCan.transform.localPosition = Vector3.zero;
                jerryCan.transform.localEulerAngles = Vector3.zero;
            }
        }


    }
}
