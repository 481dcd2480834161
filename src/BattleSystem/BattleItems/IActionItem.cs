/*
 * Common surface of unit actions: a name, the animation setup used when the action plays, and a
 * settable Overtaken flag; IMoveActionItem extends it.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public interface IActionItem
    {
        string Name { get; }
        AnimationUnitSetup AnimationSetup { get; }
        bool Overtaken { get; set; }
    }

}
