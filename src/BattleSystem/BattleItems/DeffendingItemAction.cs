/*
 * Abstract base for defensive items. It passes its arguments to AttackItemAction with
 * WeaponItemType.None, and by default it is not temporary, not equippable and has no cooldown. It
 * adds no behaviour of its own.
 */
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public abstract class DeffendingItemAction : AttackItemAction
    {       
        protected DeffendingItemAction(
            int range,
            int totalAtacks,
            ItemAnimator.AnimationUnitSetup animationSetup,
            IUnit owner,
            bool isTemporarily = false,
            bool isEquiptable = false,
            int cooldown = 0)
            : base(range, totalAtacks, animationSetup, owner, isTemporarily, isEquiptable, cooldown, Inventory.WeaponItemType.None)
        {

        }
    }
}
