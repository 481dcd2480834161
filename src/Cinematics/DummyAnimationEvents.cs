/*
 * Gives animation events named HitTarget and PlaySound a receiver whose bodies do nothing.
 */
using UnityEngine;

namespace VeldeFen.Highwater.Cinematics
{
    public class DummyAnimationEvents : MonoBehaviour
    {
        public void HitTarget()
        {
        
        }
    
        public void PlaySound()
        {
        
        }
    }
}
