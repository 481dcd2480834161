/*
 * A trait that starts inactive; Activate switches it on, SetActivated switches it back off, and
 * its value is zero.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class Bloodlust : ITrait
    {
        public void Activate()
        {
            isActive = true;
        }

        public void SetActivated()
        {
            isActive = false;
        }

        private bool isActive;

        public bool IsActive => isActive;
        public int Value => 0;
    }
}
