/*
 * Ends the hack on the owner, an AIUnit, and returns it to normal. StartItemAction clears the
 * hacked flag, effect and trait, and takes the controlling unit out of hacker mode. If the unit
 * stands beside half cover and is not already crouching, it crouches. The action targets only the
 * owner's own node and finishes shortly after the hit.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections;
using System.Linq;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class ReleaseItemAction : AttackItemAction
    {
        private string alias;
        public override string Name { get { return alias; } }

        /// <summary>
        /// Built with range 0, -1 total attacks, no owner and no weapon type; Overtaken and
        /// WithoutTarget are set straight after.
        /// </summary>
        public ReleaseItemAction(string alias, AnimationUnitSetup animationUnitSetup) : base(0, -1, animationUnitSetup, null, false, false, 0, WeaponItemType.None)
        {
            // An empty alias falls back to "Release robot".
            this.alias = alias.Length > 0 ? alias : "Release robot";
            Overtaken = true;
            WithoutTarget = true;
        }

        public override void ApplyEffectsOnHit()
        {
            (owner as Unit).StartCoroutine(FinishAttack());
        }

        private IEnumerator FinishAttack()
        {
            // A short 0.1 s delay before reporting completion.
            yield return new WaitForSeconds(0.1f);
            onActionFinished?.Invoke();
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // Valid only on the node the owner itself occupies.
            return node.GetActiveObject() != null && owner == (node.GetActiveObject() as IUnit);
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // Any animation event only unsubscribes; completion comes from ApplyEffectsOnHit.
            owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            AIUnit unit = owner as AIUnit;
            unit.IsHacked = false;
            unit.HackedEffect?.SetActive(false);
            // Passes a fresh HackedTrait together with the two flags to report the hacked trait
            // change.
            unit.OnTraitHasChanged(new HackedTrait(), false, true);
            unit.UnitInControl.InHackerMode = false;
            unit.UnitInControl.HandleReleaseAction();
            // Crouches only when some neighbour holds half cover and the unit is still standing,
            // so an existing crouch is left alone.
            if (unit.currentNode.Neighbours.Any(N => N?.GetActiveObject() is HalfCover) && !unit.GetIsCrouching())
            {
                unit.SetInCrouch(true);
            }
        }
    }
}
