/*
 * A ranged attack that throws a prop object at its target. On the hit event it detaches the prop
 * and moves it to one unit above the target, along a parabola or a straight line at a fixed speed.
 * On arrival it applies the base hit effects and the prop's explosion. PutDownProp reuses the same
 * hit event to lower the prop instead. The dropingItem flag tells the two cases apart, so it must
 * be set before that event arrives.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Utils;
using System;
using System.Collections;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class ProjectileRangeAttack : RangeItemAction
    {
        /// <summary>
        /// World units per second. Example: a 6-unit throw lasts 0.5 seconds.
        /// </summary>
        protected const float MOVE_OBJECT_SPEED = 12f;

        /// <summary>
        /// Set by PutDownProp and cleared when the drop's hit event arrives.
        /// </summary>
        bool dropingItem = false;
        System.Action OnDropItemFinish;
        bool isParabola;

        public ProjectileRangeAttack(GameObject projectileProp,
            int range, string alias, int damage, IUnit owner,
            int totalAttacks,
            AnimationUnitSetup animationUnitSetup,
            bool isTemporarily = false, bool isParabola = true)
            : base(range, alias, damage, owner, totalAttacks, animationUnitSetup, WeaponItemType.None, isTemporarily, projectileProp, 0, false)
        {
            this.isParabola = isParabola;
        }

        public override bool ClearOnSelectionChange() => true;

        public override void ApplyEffectsOnHit()
        {
            // Drop path: clears the flag and invokes the stored finish callback. No projectile is
            // thrown.
            if (dropingItem)
            {
                dropingItem = false;
                propObj.TryGetComponent<Prop>(out Prop prop);
                OnDropItemFinish?.Invoke();
            }
            else
            {
                (owner as Unit).StartCoroutine(TravelToPosition());
                (owner as Unit).UnitAnimatorBaseController.SetBasicIdle();
            }
        }

        IEnumerator TravelToPosition()
        {
            // Unparented so the prop stops following the owner while in flight.
            propObj.transform.SetParent(null);
            if (propObj.TryGetComponent<ProjectileProp>(out ProjectileProp projectileProp))
            {
                projectileProp.ActivateTrail();
            }

            Vector3 startPos = propObj.transform.position;
            Vector3 endPos = target.WorldPosition + Vector3.up * 1f;
            // Flight time is distance divided by speed. A zero distance skips the loop.
            float animTime = Vector3.Distance(startPos, endPos) / MOVE_OBJECT_SPEED;
            float t = 0.0f;
            while (t < animTime)
            {
                if (isParabola)
                {
                    // The arc height parameter is 1.5, with progress given as elapsed time over
                    // flight time.
                    propObj.transform.position = GeometryUtils.ParabolaLerp(startPos, endPos, 1.5f, t / animTime);
                }
                else
                {
                    propObj.transform.position = Vector3.Lerp(startPos, endPos, t / animTime);
                }
                // The prop is not snapped to endPos after the loop, so it stops at the last
                // interpolated point.
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // The base hit effects are applied only once the prop arrives.
            base.ApplyEffectsOnHit();
            if (propObj.TryGetComponent<ProjectileProp>(out projectileProp))
            {
                projectileProp.ActivateExplosion(target.GridTile.transform, (owner as Unit).transform);
                if(projectileProp is ProjectilePropExtinguisher extinguisher)
                {
                    ItemSoundPool.PlaySound("FireExtingusherHit", extinguisher.transform);
                }
            }
            // The prop is hidden after impact, not destroyed.
            propObj.SetActive(false);

        }

        public override void SetSelected(Unit owner, bool isSelected)
        {
            // No owner graphic manipulation
        }

        public override bool IsPropAction() => true;
        /// <summary>
        /// Ignored while a drop is already in progress or when the object has no Prop. An
        /// extinguisher uses the PickupWall clip, and other props use DropShield. The next hit
        /// event then runs the drop branch of ApplyEffectsOnHit, which calls onFinish.
        /// </summary>
        public override void PutDownProp(Action onFinish)
        {
            if (propObj.TryGetComponent<Prop>(out Prop prop) && !dropingItem)
            {
                dropingItem = true;
                if (prop is ProjectilePropExtinguisher)
                    owner.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupWall));
                else
                    owner.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.DropShield));
                owner.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                owner.GetAnimationController().HitActionDefault();
                OnDropItemFinish = onFinish;
            }
        }
    }
}
