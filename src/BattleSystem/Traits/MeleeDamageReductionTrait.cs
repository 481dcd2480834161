/*
 * An always-active trait whose value is whatever the public reductionDamage field holds.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class MeleeDamageReductionTrait : ITrait
    {
        public bool IsActive => true;
        public int Value => reductionDamage;

        public int reductionDamage;
    }
}
