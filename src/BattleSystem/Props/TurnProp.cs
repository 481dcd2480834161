/*
 * Base for props that act at turn end. OnTurnEnd stores a completion callback, reactions tracked
 * by animationWaitingSystem report through OnReactionFinished, and the callback fires once the
 * waiting system is finished. RemoveProp raises OnRemoveTurnProp.
 */
using System;
using VeldeFen.Highwater.BattleSystem.Animations;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public abstract class TurnProp : Prop
    {
        protected AnimationWaitingSystem animationWaitingSystem = new AnimationWaitingSystem();
        public event Action<TurnProp> OnRemoveTurnProp;

        protected Action onActionFinished;
        public abstract void OnTurnEnd(Action OnActionFinished);

        protected void RemoveProp()
        {
            OnRemoveTurnProp?.Invoke(this);
        }

        protected virtual void CheckFinish()
        {
            if (animationWaitingSystem.IsFinished)
            {
                onActionFinished?.Invoke();
            }
        }

        protected virtual void OnReactionFinished()
        {
            animationWaitingSystem.Finished();
            CheckFinish();
        }

        public virtual bool HasVisibleActivity() => true;

        public virtual bool ShouldActivateOnHumanTurn() => false;
    }
}
