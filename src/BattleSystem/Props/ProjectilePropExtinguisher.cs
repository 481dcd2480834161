/*
 * Specialises the projectile prop for a fire extinguisher hung on a wall. It uses a different
 * pickup clip, idle clip, throw clip and sound. It also turns the unit to a stored orientation
 * during pickup and holds the prop at a fixed offset in the right hand. SetUp and ResetProp place
 * the prop on one side of its node according to that orientation.
 */
using System;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using UnitEquipPositions = VeldeFen.Highwater.BattleSystem.Units.UnitEquipPositions;
using VeldeFen.Highwater.Sound;
using UnityEngine;
using ItemAnimatorController = VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator.ItemAnimatorController;
using AnimationClipType = VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator.AnimationClipType;
using AnimationUnitSetup =
    VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator.AnimationUnitSetup;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class ProjectilePropExtinguisher : ProjectileProp
    {
        [SerializeField]
        private int orientation;
        
        [SerializeField]
        private Transform visualObject;
        
        public override void Activate(Node node, Node node2, Action onFinished)
        {
            this.onFinished = onFinished;
            // A node holding no IUnit makes the cast null, and the call below then throws.
            unit = node.GetActiveObject() as Units.IUnit;
            
            unit!.RemoveCurrentAttackAction(() =>
            {
                
                unit.GetAnimationController().OverrideAnimation(
                    ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupWall));
                
                unit.GetAnimationController().HitActionDefault();
                // Turns the unit to face the orientation the extinguisher was placed with.
                unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                (unit as Units.Unit).SetOrientation(orientation);

                (unit as Units.Unit).CheckIsAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, AddTempAttack);
            });
        }

        protected override void PlayPickupSound()
        {
            ItemSoundPool.PlaySound("FireExtinguisherPickUp", transform);
        }

        protected override void ApplyEffectsOnHit()
        {
            unit.GetAnimationController().OverrideAnimation(
                ItemAnimatorController.Instance.GetAnimation(AnimationClipType.FireExtinguisherIdle));
            // Clears the wall tilt set by SetOnWall before the prop is held.
            visualObject.localEulerAngles = Vector3.zero;
            gameObject.transform.SetParent(
                unit.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand), false);

            // A fixed offset under the right hand, used instead of the hand midpoint the base
            // class uses.
            transform.localPosition = new Vector3(0.06f, 0.1f, -0.03f);

            transform.localEulerAngles = - Vector3.forward * 180;
            
            currentNode.ActivePropObject = null;
        }

        protected override void AddTempAttack()
        {
            // The attack uses the extinguisher throw clip, and its last flag is false where the
            // base projectile passes true.
            unit.AddTemporaryAttackaction(new ProjectileRangeAttack( gameObject, range,"ProjectileExtinguisher", damage, unit, 1,
                 new AnimationUnitSetup()
                {
                    animationClipType = AnimationClipType.FireExtinguisherThrow,
                },
                true, false));
            
            onFinished?.Invoke();
            OnPickedUp?.Invoke();
        }
        
        /// <summary>
        /// Takes range before damage, unlike SetDamageAndRange, and needs currentNode set already
        /// because SetOnWall reads it.
        /// </summary>
        public void SetUp(int range, int damage, int orientation)
        {
            
            SetDamageAndRange(damage, range);
            this.orientation = orientation;
            transform.localEulerAngles = Vector3.up * (orientation * 45 + 90);
            SetOnWall();
        }

        public override void ResetProp(Node node)
        {
            base.ResetProp(node);
            SetOnWall();
        }

        /// <summary>
        /// Moves the prop to its node, then tilts the visual 65 degrees and shifts the prop 1.25 up
        /// and 0.75 toward one side, for example orientation 2 adds (0.75, 1.25, 0).
        /// </summary>
        private void SetOnWall()
        {
            transform.position = currentNode.WorldPosition;
            // Rotation is cleared here, so only the position offsets below depend on orientation.
            transform.localEulerAngles = Vector3.zero;
            visualObject.localEulerAngles = Vector3.forward * (-65);
            
            switch (orientation)
            {
                case 0:
                    transform.localPosition += new Vector3(0, 1.25f, 0.75f);
                    break;
                case 2:
                    transform.localPosition += new Vector3(0.75f, 1.25f, 0f);
                    break;
                case 4:
                    transform.localPosition += new Vector3(0f, 1.25f, -0.75f);
                    break;
                case 6:
                    transform.localPosition += new Vector3(-0.75f, 1.25f, 0f);
                    break;
            }
        }
    }
}
