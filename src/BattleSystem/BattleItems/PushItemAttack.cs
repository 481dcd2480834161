/*
 * Resolves a push attack on a hit and previews where a push would send units. ApplyEffectsOnHit
 * narrows the target to an enemy Unit and hands it to the virtual ActionOnMovableActors, which
 * does nothing in this class. MarkMoveNode draws an arrow on the tile where the target, or a unit
 * behind it that would be shoved along, would land, using CanMoveUnitFromNode's destination rules.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Library.Utils;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class PushItemAttack : AttackItemAction
    {
        private readonly string alias;

        private Unit targetUnit;

        public PushItemAttack(int range, string alias, int damage, int totalAttacks,
            ItemAnimator.AnimationUnitSetup animationUnitSetup, IUnit owner, bool isEquiptable = false,
            WeaponItemType weaponItemType = WeaponItemType.None) : base(range, totalAttacks, animationUnitSetup,
            owner,
            false, isEquiptable, 0, weaponItemType)
        {
            searchType = GridSearchType.SightReachableElevated;
            // An empty alias falls back to "Push".
            this.alias = alias.Length > 0 ? alias : "Push";
            Damage = damage;
        }

        public override string Name => alias;

        public override void ApplyEffectsOnHit()
        {
            IActiveObject activeObject = target.GetActiveObject();
            // Props, friendly objects and empty tiles are ignored; only an enemy Unit goes
            // further.
            if (activeObject == null || !activeObject.IsEnemyTo(owner) || !(activeObject is Unit unit))
            {
                return;
            }

            ActionOnMovableActors(unit);
        }


        /// <summary>
        /// Same destination rules as the pull variant, but read through NeighboursAll; it is
        /// protected so derived classes can reuse it.
        /// </summary>
        protected bool CanMoveUnitFromNode(Node enemyNode, int requiredNode)
        {
            return enemyNode.NeighboursAll[requiredNode] != null &&
                (enemyNode.NeighboursAll[requiredNode].tileType == TileType.Passable) &&
                enemyNode.NeighboursAll[requiredNode].tileLevel <= enemyNode.tileLevel &&
                enemyNode.NeighboursAll[requiredNode].GridTile.enabled;
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // Besides holding an attackable enemy, the target tile must be on the owner's tile
            // level.
            return node.GetActiveObject() != null && node.GetActiveObject() is IAttackable &&
                node.GetActiveObject().IsEnemyTo(owner) && node.tileLevel == owner.CurrentNode.tileLevel;
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // The handler unsubscribes on whatever event arrives first, so a push is applied only
            // when HitTarget is that first event.
            owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            if (animationEvent == AnimationEvents.HitTarget)
            {
                ApplyEffectsOnHit();
            }
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            Unit unitOwner = (Unit)owner;

            unitOwner.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance
                .GetAnimation(AnimationSetup.animationClipType));
            unitOwner.GetAnimationController().HitActionDefault();
        }

        protected virtual void ActionOnMovableActors(Unit enemyUnit)
        {
        }

        /// <summary>
        /// Preview only; nothing moves. If the tile behind the target holds a unit that can step
        /// one tile further onto an empty tile, the arrow goes on that further tile. If that unit
        /// is stuck, no arrow is drawn.
        /// </summary>
        public override void MarkMoveNode(Node originNode, Node targetNode)
        {
            IActiveObject originObject = originNode.GetActiveObject();
            if (originObject == null)
            {
                return;
            }

            int requiredNode =
                ActionPushTargetFinderUtils.FindTargetNode(
                    ActionPushTargetFinderUtils.FindMyNodeIndex(originObject, targetNode));
            Node nodeBehindTarget = targetNode.Neighbours[requiredNode];

            if (nodeBehindTarget == null)
            {
                return;
            }

            if (CanMoveUnitFromNode(targetNode, requiredNode) &&
                (nodeBehindTarget.GetActiveObject() == null || nodeBehindTarget.GetActiveObject() is Unit))
            {
                // The check above ensures any occupant here is a Unit.
                if (nodeBehindTarget.GetActiveObject() is { } middleEnemy)
                {
                    if (CanMoveUnitFromNode(middleEnemy.currentNode, requiredNode) &&
                        middleEnemy.currentNode.Neighbours[requiredNode] != null &&
                        middleEnemy.currentNode.Neighbours[requiredNode].GetActiveObject() == null)
                    {
                        middleEnemy.currentNode.Neighbours[requiredNode].GridTile.MarkTileArrow(requiredNode + 1);
                    }
                }
                else
                {
                    nodeBehindTarget.GridTile.MarkTileArrow(requiredNode + 1);
                }
            }
        }
    }
}
