/*
 * An always-active trait whose value is fixed at zero.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class BleedingImmunity : ITrait
    {
        public bool IsActive => true;
        public int Value => 0;
    }
}
