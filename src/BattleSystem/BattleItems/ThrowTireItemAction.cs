/*
 * Obsolete attack action that throws a carried tire prop in one of eight grid directions.
 * StartItemAction stores the clicked node and the owner, then plays the throw clip. On the
 * HitTarget event the handler unsubscribes, and ApplyEffectsOnHit detaches the tire, sets it
 * rolling in the direction found by GetDirection and lets the prop apply its own hit effects. Any
 * node, including an empty one, is accepted as a target.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    [System.Obsolete]
    public class ThrowTireItemAction : AttackItemAction
    {
        private OldCarTireProp oldCarTireProp;
        private Node clickedNode;
        private Unit owner;
        public override string Name => alias;
        protected string alias = "";
        public ThrowTireItemAction(
            int range,
            int totalAtacks,
            ItemAnimator.AnimationUnitSetup animationSetup,
            IUnit owner,
            OldCarTireProp prop,
            bool isTemporarily = false,
            bool isEquiptable = false,
            int cooldown = 0,
            WeaponItemType weaponItemType = WeaponItemType.None)
            : base(range, totalAtacks, animationSetup, owner, isTemporarily, isEquiptable, cooldown,weaponItemType)
        {
            // Directional search and a range of 1 are forced here, whatever range the caller
            // passes in.
            searchType = GridSearchType.Directional;
            this.range = 1;
            // Field initializers run before the constructor body, so alias is still "" at this
            // point and Name always becomes "Throw tire".
            alias = alias.Length > 0 ? alias : "Throw tire";
            oldCarTireProp = prop;
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            return true;
        }
        protected override void StartItemAction(IUnit owner, Node node)
        {
            clickedNode = node;
            // The owner is cast to Unit; ApplyEffectsOnHit and GetDirection read this field and
            // clickedNode, so StartItemAction must run first.
            this.owner = (Unit)owner;
            this.owner.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(global::VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator.AnimationClipType.ThrowTire));
            this.owner.GetAnimationController().HitActionDefault();
        }

        public override void ApplyEffectsOnHit()
        {
            oldCarTireProp.transform.SetParent(null);
            // The tire is turned to face along the thrower's forward vector before it starts
            // rolling.
            oldCarTireProp.transform.rotation = Quaternion.LookRotation(owner.transform.forward);
            oldCarTireProp.SetRolling();
            oldCarTireProp.direction = GetDirection();
            oldCarTireProp.ApplyEffectsOnHit();
        }

        private int GetDirection()
        {
            // Each of the eight neighbour directions is scanned as a straight ray through
            // Neighbours[i] until a null edge, and the first ray containing the clicked node gives
            // the index. A node three steps along direction 5 returns 5; a node on no ray falls
            // through to 0.
            int result = 0;
            for (int i = 0; i < 8; i++)
            {
                Node currentNode = owner.currentNode.Neighbours[i];
                while(currentNode != null)
                {
                    if(currentNode == clickedNode)
                    {
                        return i;
                    }

                    currentNode = currentNode.Neighbours[i];
                }
            }
            return result;
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }

        public override bool CanBeExecutedOnEmptyTile(Node node)
        {
            return true;
        }

        public override List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            // No affected nodes are reported; the method returns null rather than an empty list.
            return null;
        }
    }
}
