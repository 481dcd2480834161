/*
 * An action that never qualifies for any node and does nothing when started, when hit, or when it
 * receives animation events.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class  DummyDisarmAction : AttackItemAction
    {

        /// <summary>
        /// It is built with range 0, -1 attacks, a default animation setup and no owner.
        /// </summary>
        public DummyDisarmAction() : base(0, -1, new AnimationUnitSetup(), null)
        {

        }

        public override string Name => "DummyDisarmAction";
        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // This always returns false, so the action can never be chosen for a target.
            return false;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {

        }

        public override void ApplyEffectsOnHit()
        {

        }
        protected override void OnAnimationEventReceived(AnimationEvents animationEvent) { }
    }
}
