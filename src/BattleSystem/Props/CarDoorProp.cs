/*
 * A car door that a unit picks up and carries as a shield. Activation records undo state and plays
 * a pickup clip chosen by whether the door lies on the ground. Once the hit animation ends, the
 * door is equipped to the unit. Applying hit effects parents the door to the right hand and swaps
 * the unit's idle and walk animations, and dropping it places it just above its node.
 */
using System;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class CarDoorProp : ShieldProp
    {
        [SerializeField] private Vector3 inHandPos;
        [SerializeField] private Vector3 inHandEuler;
        public const string ACTIVATOR_ID_SHIELD_DOOR = "Activate Car";

        protected override bool SetPositionOnNode => false;

        public override void Activate(Node node, Node node2, System.Action onFinished)
        {
            // The door is recorded first, before the callback is stored or the unit's actions
            // change.
            UndoManager.Record(this);
            SetOnFinish(onFinished);
            unit = node.GetActiveObject() as IUnit;
            unit.RemoveCurrentAttackAction(() =>
            {
                // isOnGround selects between the ground pickup clip and the standard one.
                if (isOnGround)
                {
                    unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupDoorFromGround));
                }
                else
                {
                    unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupDoor));
                }
                
                unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                unit.GetAnimationController().HitActionDefault();
                (unit as Unit).CheckIsAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, FinishActivation, 0.1f, 0.2f);
            });
        }
        
        protected override void ApplyEffectsOnHit()
        {
            unit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            // The door is parented without keeping its world position, so inHandPos and
            // inHandEuler are offsets from the right-hand equip point.
            gameObject.transform.SetParent(unit.GetUnitEquipPositions()
                .GetEquipPosition(Units.UnitEquipPositions.EquipPosition.RightHand), false);
            gameObject.transform.localPosition = inHandPos;
            gameObject.transform.localEulerAngles = inHandEuler;
            
            // The carried item's empty-hands clips take priority; when one is null, the shared
            // classic idle or walk clip is used instead.
            var defaultAnimation = visualItemObject.GetAnimation(AnimationIndex.EmptyHandsIdle) ?? ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ClassicIdle);
            unit.GetAnimationController().OverrideAnimation(defaultAnimation);
            var walkAnimation = visualItemObject.GetAnimation(AnimationIndex.EmptyHandsWalk) ?? ItemAnimatorController.Instance.GetAnimation(AnimationClipType.Walk);
            unit.GetAnimationController().OverrideAnimation(walkAnimation);
        }
        
        protected override void FinishActivation()
        {
            // ResetNode runs both before and after EquipProp, and the callback fires only after
            // both.
            ResetNode();
            unit.EquipProp(this);
            ResetNode();
            onFinished?.Invoke();
        }

        public override void DroppedDown()
        {
            // The door is lifted 0.2 units above the node's world position, and its rotation is
            // cleared.
            transform.position = currentNode.WorldPosition + Vector3.up * 0.2f;
            transform.rotation = Quaternion.identity;
        }
    }
}
