/*
 * A serializable ShelfProp subtype that adds no members of its own.
 */
using System;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    [Serializable]
    public class CanShelfProp : ShelfProp
    {
    }
}
