/*
 * An always-active trait with value zero that also maps itself to the Hacked buff ID.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;

namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class HackedTrait : ITrait, IBuffEffect
    {
        public bool IsActive => true;
        public int Value => 0;

        public BuffID GetBuffID()
        {
            return BuffID.Hacked;
        }
    }
}
