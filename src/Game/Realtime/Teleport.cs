/*
 * Links two docks. ExecuteTeleport runs both docks' interactions and the destination's
 * Teleporting, then sets the radio by the destination: paused if the destination asks for that,
 * otherwise in its on-land mode.
 */
using VeldeFen.Highwater.Game.Realtime.Docks;
using VeldeFen.Highwater.Sound.Radio;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class Teleport : MonoBehaviour
    {
        [SerializeField]
        private Dock currentDock;

        [SerializeField]
        private Dock destinationDock;
        
        public void ExecuteTeleport()
        {
            currentDock.ExecuteInteraction();
            destinationDock.ExecuteInteraction();
            destinationDock.Teleporting();
            
            if (destinationDock.ShouldPauseRadio)
            {
                RadioPlayer.Instance.PlayPauseRadio(false);
            }
            else
            {
                RadioPlayer.Instance.SetRadioOnLand(true);
            }
        }

            void OnDrawGizmosSelected()
        {
            // Draws a red editor line between the docks only when both are assigned.
            if (currentDock == null || destinationDock == null)
            {
                return;
            }
            
            Gizmos.color = Color.red;
            Gizmos.DrawLine(currentDock.transform.position, destinationDock.transform.position);
        }
    }
}
