/*
 * A trait that starts active; Deactivate switches it off, Activate switches it back on, and its
 * value is zero.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class SecondWind : ITrait
    {
        public bool IsActive { get; private set; } = true;

        public void Activate()
        {
            IsActive = true;
        }

        public void Deactivate()
        {
            IsActive = false;
        }

        public int Value => 0;
    }
}
