/*
 * An always-active trait with value two that also maps itself to the Berserker buff ID.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;

namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class Berseker : ITrait, IBuffEffect
    {
        public bool IsActive => true;
        public int Value => 2;

        public BuffID GetBuffID()
        {
            return BuffID.Berserker;
        }
    }
}
