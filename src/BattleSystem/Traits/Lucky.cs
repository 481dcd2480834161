/*
 * An always-active trait of value zero that maps to the Lucky buff ID and carries a settable
 * TurnCount starting at -1.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.UI;

namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class Lucky : ITrait, IBuffEffect
    {
        public bool IsActive => true;
        public int Value => 0;
        public int TurnCount { get; set; } = -1;

        public BuffID GetBuffID()
        {
            return BuffID.Lucky;
        }
    }
}
