/*
 * An always-active trait whose value is whatever the public bonusDamage field holds.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class MeleeBonusTrait : ITrait
    {
        public bool IsActive => true;
        public int Value => bonusDamage;

        public int bonusDamage;
    }
}
