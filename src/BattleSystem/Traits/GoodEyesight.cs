/*
 * An always-active trait whose value is fixed at one.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class GoodEyesight : ITrait
    {
        public bool IsActive => true;
        public int Value => 1;
    }
}
