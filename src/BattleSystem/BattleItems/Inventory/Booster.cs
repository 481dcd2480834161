/*
 * Shared base for boosters that run as item actions on their owner. StartItemAction swaps in the
 * clip ItemAnimatorController gives for this setup and plays the default hit. It also makes the
 * waiting system expect one step and passes IN_DEFAULT_HIT to SetupOnHitAnimationFinished. Once
 * that system reports finished, CheckFinish calls ApplyEffectsOnHit, which each subclass overrides
 * to apply its effect and raise onActionFinished.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    public abstract class Booster : AttackItemAction
    {
        public ObservableItem ObservableType { get; set; }
        
        public InventoryType BoosterType { get; set; }

        /// <summary>
        /// Passes 0 and null as the base's first and fourth arguments; turnCount and the temporary
        /// flag go through unchanged.
        /// </summary>
        public Booster(int turnCount, AnimationUnitSetup animationUnitSetup, ObservableItem observableItem, bool isTemporarily = false) : base(0, turnCount,
            animationUnitSetup, null, isTemporarily)
        {
            ObservableType = observableItem;
        }

        public override void ApplyEffectsOnHit()
        {
        }

        /// <summary>
        /// True only when the node holds an active object that IsEnemyTo reports as an enemy of the
        /// owner.
        /// </summary>
        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            return node.GetActiveObject() != null && node.GetActiveObject().IsEnemyTo(owner);
        }

        /// <summary>
        /// Only unsubscribes from the owner's animation events, so this handler runs at most once
        /// per subscription.
        /// </summary>
        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            Unit baseUnit = (Unit) owner;
            baseUnit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            baseUnit.GetAnimationController().HitActionDefault();
            
            animationWaitingSystem.SetInitial(1);
            SetupOnHitAnimationFinished(Character.AnimatorParameters.States.IN_DEFAULT_HIT);
        }

        protected override void CheckFinish()
        {
            if (animationWaitingSystem.IsFinished)
            {
                ApplyEffectsOnHit();
            }
        }
    }
}
