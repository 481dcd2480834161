/*
 * An always-active trait with value one that also maps itself to the Anthena buff ID.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;

namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class DamageAnatheme : ITrait, IBuffEffect
    {
        public bool IsActive => true;
        public int Value => 1;
        
        public BuffID GetBuffID()
        {
            return BuffID.Anthena;
        }
    }
}
