/*
 * A column prop variant that leaves its tiles enabled, blocks line of sight on its start node
 * while standing and lifts that block once its fall finishes.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.BattleSystem.Grid;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class BigColumnProp : StatueColumnProp
    {
        public override bool ShouldDisableTiles()
        {
            return false;
        }

        public override void SetStartPosition(Node node)
        {
            base.SetStartPosition(node);
            node.TileCharacteristics.blockLos = true;
        }

        protected override void FinishFalling()
        {
            currentNode.TileCharacteristics.blockLos = false;
            // Detaching keeps the animator's world pose while freeing it from this prop's
            // transform.
            animator.transform.SetParent(null, true);
        }
        
        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            (startNode.GetActiveObject() as Units.IUnit).GetAnimationEventReceiver().AnimationEvent -=
                OnAnimationEventReceived;

            // The handler has already removed itself, so only the first event from the unit on
            // startNode is handled; only HitTarget starts the fall, and any other first event ends
            // the subscription with no fall.
            if (animationEvent == AnimationEvents.HitTarget)
            {
                animator.SetInteger(FALL_DIRECTION, direction);
                ItemSoundPool.PlaySound("DNAStatue", transform);
                animator.enabled = true;
                ApplyEffectsOnHit();
            }
        }
    }
}
