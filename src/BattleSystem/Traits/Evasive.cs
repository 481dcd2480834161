/*
 * A trait that starts active and goes inactive once Activate is called; its value is zero.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class Evasive : ITrait
    {
        private bool isActive = true;

        public void Activate()
        {
            isActive = false;
        }

        public bool IsActive => isActive;
        public int Value => 0;
    }
}
