/*
 * Lets a unit with more than 1 HP spawn a copy of itself on an empty, prop-free node in sight.
 * StartItemAction plays the owner's animation and a particle. When the owner's HitTarget event
 * arrives, CloneAndMoveUnit creates the clone, gives it one less HP than the owner, and throws it
 * in an arc onto the target node. Once the clone lands, it occupies the node and plays its spawn
 * animation. Its own HitTarget event restores its basic animations, and OnHitAnimationFinished
 * runs when its hit state ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Utils;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class CloneItemAction : AttackItemAction
    {
        private string alias;
        /// <summary>
        /// The most recent clone; OnClonedUnitEvent reads it, and each use of the item overwrites
        /// it.
        /// </summary>
        private Unit clonedUnit;

        public CloneItemAction(
            int range,
            int effectCooldown, 
            string alias, 
            int totalAttacks, 
            ItemAnimator.AnimationUnitSetup animationUnitSetup,
            VeldeFen.Highwater.BattleSystem.Units.IUnit owner)
            : base(
                range: range,
                totalAttacks: totalAttacks,
                animationSetup: animationUnitSetup,
                owner: owner,
                isTemporarily: false,
                isEquiptable: false,
                cooldown: effectCooldown,
                weaponItemType: Inventory.WeaponItemType.None)
        {
            searchType = GridSearchType.SightReachableElevated;
            this.alias = alias.Length > 0 ? alias : "Clone";
        }

        public override string Name => alias;

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // The clone receives the owner's HP minus 1, so an owner at 1 HP or less would produce
            // a clone with 0 HP or less.
            if (owner.GetHealthPoints() <= 1)
            {
                return false;
            }
            // The target node must have neither a unit nor a prop on it.
            var returnValue = node.GetActiveObject() == null && node.ActivePropObject == null;


            return returnValue;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            var unit = owner as Unit;
            unit.GetAnimationController()
                .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
            ShowParticle();
        }

        public override void ApplyEffectsOnHit()
        {
            (_owner as Unit).StartCoroutine(CloneAndMoveUnit());
        }

        private IEnumerator CloneAndMoveUnit()
        {
            // The cloned unit is created first and placed on the node only after its flight.
            clonedUnit = (_owner as Unit).CloneSelf(target) as Unit;
            ItemSoundPool.PlaySound("RobotSpawn", clonedUnit.transform);
            // Example: an owner at 5 HP produces a clone with 4 HP.
            clonedUnit.SetHelathPoints(_owner.GetHealthPoints() - 1);
            // The arc starts one unit in front of the owner and one unit up.
            Vector3 startPos = (_owner as Unit).transform.position + (_owner as Unit).transform.forward + Vector3.up;
            Vector3 endPos = target.WorldPosition;
            clonedUnit.transform.position = startPos;
            clonedUnit.GetAnimationController().SetTurnBaseInstant();
            clonedUnit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.RobotSpawnIdle));
            float t = 0;

            // t grows by deltaTime each frame, so the flight lasts about one second whatever the
            // frame rate.
            while (t < 1)
            {
                clonedUnit.transform.position = GeometryUtils.ParabolaLerp(startPos, endPos, 3, t);
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // The loop exits with t below 1 on its last drawn frame, so the clone is snapped onto
            // the node exactly.
            clonedUnit.transform.position = target.WorldPosition;
            target.SetActiveObject(clonedUnit);
            clonedUnit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.RobotSpawn));
            clonedUnit.GetAnimationController().HitActionDefault();
            clonedUnit.GetAnimationEventReceiver().AnimationEvent += OnClonedUnitEvent;
            // OnHitAnimationFinished is called once the clone's IN_DEFAULT_HIT state has finished.
            clonedUnit.CheckIsAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, () => OnHitAnimationFinished(), 0, 0.5f);
        }

        private void OnClonedUnitEvent(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                // A one-shot handler: the clone returns to its basic animations and the handler
                // unsubscribes itself.
                clonedUnit.LoadBasicAnimations();
                clonedUnit.GetAnimationEventReceiver().AnimationEvent -= OnClonedUnitEvent;
            }
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }

        /// <summary>
        /// Returns true because the only valid target for this item is an empty tile.
        /// </summary>
        public override bool CanBeExecutedOnEmptyTile(Node node)
        {
            return true;
        }

        public void ShowParticle()
        {
            // The particle is created under the owner to take its position and rotation, then
            // detached with its world transform kept, so it stays in place while the owner moves.
            var vfx = UnityEngine.Object.Instantiate(VisualItemGenerator.Instance.GetParticle("Stun Gun"), (_owner as Unit).transform);
            vfx.transform.localPosition = Vector3.zero;
            vfx.transform.localEulerAngles = Vector3.zero;
            vfx.transform.SetParent(null, true);
        }
    }
}
