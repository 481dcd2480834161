/*
 * An always-active trait whose value is the number given to the constructor, fixed afterwards.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class Slow : ITrait
    {
        private int value;

        public Slow(int value)
        {
            this.value = value;
        }
        public bool IsActive => true;
        public int Value => value;
    }
}
