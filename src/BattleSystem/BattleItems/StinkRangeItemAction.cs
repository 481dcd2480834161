/*
 * Performs a ranged attack on an enemy, then spreads stink clouds over the target node and each of
 * its Neighbours, each cloud set up with a duration of 2. Nodes that already hold a prop get no
 * cloud. The action reports finished as soon as the clouds are placed, without waiting on the
 * animation system.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class StinkRangeItemAction : RangeItemAction
    {
        private const int STINK_DURATION = 2;

        public override string Name => alias;
        
        public StinkRangeItemAction(int range, int cooldown, string alias, int damage, IUnit owner, int totalAttacks, AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType, bool isTemporarily = false, GameObject prop = null) : base(range, alias, damage, owner, totalAttacks, animationUnitSetup, weaponItemType, isTemporarily, prop, cooldown)
        {
            this.alias = alias.Length > 0 ? alias : "Stink";
        }
        
        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // An empty node gives null, which ?? turns into false, so only nodes holding an enemy
            // qualify.
            return node.GetActiveObject()?.IsEnemyTo(owner) ?? false;
        }
        
        public override void ApplyEffectsOnHit()
        {
            base.ApplyEffectsOnHit();
            
            CreateStinkClouds();
            
            onActionFinished?.Invoke();
        }

        private void CreateStinkClouds()
        {
            CreateStinkCloud(target);
            
            foreach (Node neighbour in target.Neighbours)
            {
                CreateStinkCloud(neighbour);
            }
           
        }

        private void CreateStinkCloud(Node onNode)
        {
            if (onNode.ActivePropObject != null) return;
            
            // Every cloud, including those on neighbours, is parented under the grandparent of the
            // target's grid tile transform.
            GameObject propClone = Object.Instantiate(propObj, onNode.WorldPosition, Quaternion.identity, target.GridTile.transform.parent.parent);
            if (propClone == null) return;
            
            StinkCloud stinkProp = propClone.GetComponent<StinkCloud>();
            stinkProp.Setup(STINK_DURATION);
            stinkProp.SetStartPosition(onNode);
        }

        public override bool CanBeExecutedOnEmptyTile(Node node)
        {
            return true;
        }
    }
}
