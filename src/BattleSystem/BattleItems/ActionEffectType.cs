/*
 * Targeting modes for action effects.
 */
using VeldeFen.Highwater.BattleSystem.Core;
using System;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    /// <summary>
    /// Under Flags, OwnerUnitTarget (3) equals UnitTarget | OwnerGround, and Ground (0) sets no
    /// bit.
    /// </summary>
    [Flags]
    public enum ActionEffectType
    {
        Ground = 0,
        UnitTarget = 1,
        OwnerGround = 2,
        OwnerUnitTarget = 3,
        GlobalTarget = 4
    }
}
