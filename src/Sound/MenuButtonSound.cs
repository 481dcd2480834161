/*
 * Plays fixed 2D FMOD menu click and hover events through SoundManager, with no position.
 */
using UnityEngine;

namespace VeldeFen.Highwater.Sound
{
    public class MenuButtonSound : MonoBehaviour
    {
        public void PlayClickSound()
        {
            SoundManager.Play2DEvent("event:/UI/Menu Click");
        }
        
        public void PlayHoverSound()
        {
            SoundManager.Play2DEvent("event:/UI/Menu Hover");
        }
    }
}
