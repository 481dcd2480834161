/*
 * An always-active trait whose value is whatever the public movementBoost field holds.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class MovementRangeTrait : ITrait
    {
        public bool IsActive => true;
        public int Value => movementBoost;

        public int movementBoost;
    }
}
