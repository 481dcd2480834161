/*
 * Ranged attack that throws a carried vending-machine prop at a target tile; it also lets the unit
 * put the prop down. ApplyEffectsOnHit branches on dropingItem. When PutDownProp has set it, the
 * drop finishes and the stored callback runs; otherwise TravelToPosition flies the prop to the
 * target, deals damage, resets animations, ends the action and hides the prop. dropingItem and
 * OnDropItemFinish carry state from PutDownProp to the next hit.
 */
using System;
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Library.Utils;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class VendingMachineRangeAttack : RangeItemAction
    {
        /// <summary>
        /// Prop travel speed in world units per second, so a 6-unit throw takes about 0.5 s.
        /// </summary>
        private const float MOVE_OBJECT_SPEED = 12;
        private bool dropingItem;
        private Action OnDropItemFinish;
        /// <summary>
        /// The cooldown passed to the base is fixed at 0.
        /// </summary>
        public VendingMachineRangeAttack(GameObject propObj,int range, string alias, int damage, IUnit owner, int totalAttacks, ItemAnimator.AnimationUnitSetup animationUnitSetup, bool isTemporarily = false, WeaponItemType weaponItemType = WeaponItemType.None) : 
            base(range, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType,isTemporarily, propObj, 0) { }

        public override void ApplyEffectsOnHit()
        {
            if (dropingItem)
            {
                // The flag is cleared first, so the hit after a drop throws again.
                dropingItem = false;
                propObj.TryGetComponent<Prop>(out Prop prop);
                (owner as Unit).LoadBasicAnimations();
                OnDropItemFinish?.Invoke();
            }
            else
            {
                (owner as Unit).StartCoroutine(TravelToPosition());    
            }
        }

        private IEnumerator TravelToPosition()
        {
            // The prop is unparented so it moves in world space, independent of the unit.
            propObj.transform.SetParent(null);
            // Each frame the prop moves toward the target tile's position, until it is within 0.1
            // units of it.
            while (!GeometryUtils.AreCloseEnough(propObj.transform.position, target.GridTile.transform.position, 0.1f))
            {
                propObj.transform.position = Vector3.MoveTowards(propObj.transform.position,
                    target.GridTile.transform.position, MOVE_OBJECT_SPEED * Time.deltaTime);
                yield return new WaitForEndOfFrame();
            }

            // Damage comes from the base half-cover calculation, and SetLucky may adjust it before
            // it is applied to the target node's occupant.
            int damage = GetCalculatedHalfCoveredDamage(owner.currentNode, target, true);
            SetLucky(ref damage, target, false);
            (target.GetActiveObject() as IAttackable).TakeDamage(damage, null);
            (owner as Unit).GetAnimationController()
                .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ClassicIdle));
            (owner as Unit).GetAnimationController()
                .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.Walk));
            // The action is reported finished before the prop is hidden, and the hit sound plays
            // at the prop's final position.
            onActionFinished?.Invoke();
            propObj.SetActive(false);
            ItemSoundPool.PlaySound("VendingMachineHit",propObj.transform);
        }

        public override void SetSelected(Unit owner, bool isSelected)
        {
        }

        public override bool ClearOnSelectionChange()
        {
            return true;
        }

        public override bool IsPropAction()
        {
            return true;
        }

        public override void PutDownProp(Action onFinish)
        {
            // Only a propObj with a Prop component can be put down; without one, no animation
            // plays and onFinish is never stored or called.
            if (propObj.TryGetComponent<Prop>(out Prop prop))
            {
                dropingItem = true;
                owner.GetAnimationController().OverrideAnimation(
                    ItemAnimatorController.Instance.GetAnimation(AnimationClipType.DropVendingMachine));
                // The base event handler is subscribed before the clip is triggered, so the drop
                // animation's events are received.
                owner.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived ;
                owner.GetAnimationController().HitActionDefault();
                OnDropItemFinish = onFinish;
            }
        }
    }
}
