/*
 * Runs a three-stage level sequence once the player enters the trigger. The caught cinematic plays
 * first. When it finishes, the prison dock interaction runs, the boat is moved to the dock, and
 * the prison-break cinematic plays with endCamera raised. When that finishes, the other character
 * boards at the seat, the battle transition starts, and the camera is lowered. Each finished
 * handler removes itself, so every stage runs once.
 */
using Cinemachine;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.Game.Realtime.Docks;
using UnityEngine;

namespace VeldeFen.Highwater.Cinematics.LevelControllers
{
    public class PrisonBreakController : MonoBehaviour
    {
        [SerializeField] private CinematicPlayer caught;
        [SerializeField] private CinematicPlayer prisonBreak;
        [SerializeField] private TransitionManager battleTM;
        [SerializeField] private Dock prisonDock;
        [SerializeField] private BoatController boat;
        [SerializeField] private BaseCharacter characterNotInBattle;
        [SerializeField] private Transform seat;
        [SerializeField] CinemachineVirtualCamera endCamera;

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                Play();
                // Disabling the collider keeps later trigger entries from starting the chain
                // again.
                if(TryGetComponent<Collider>(out var col))
                    col.enabled = false;
            }
        }

        private void Play()
        {
            caught.OnCinematicFinished += PlayPrisonBreak;
            caught.Play();
        }

        private void PlayPrisonBreak()
        {
            caught.OnCinematicFinished -= PlayPrisonBreak;
            // Saving is turned off only for this scripted dock interaction and turned back on
            // straight after.
            prisonDock.SetShouldSave(false);
            prisonDock.ExecuteInteraction();
            prisonDock.SetShouldSave(true);
            boat.transform.position = prisonDock.GetBoatDockingPosition();
            prisonBreak.OnCinematicFinished += StartBattle;
            prisonBreak.Play();
            // Priority 1000 lets Cinemachine choose this camera over live cameras with lower
            // priority until StartBattle sets it back to 0.
            endCamera.Priority = 1000;
        }
        
        private void StartBattle()
        {
            prisonBreak.OnCinematicFinished -= StartBattle;
            characterNotInBattle.EnterBoat(seat);
            battleTM.TriggerStart();
            endCamera.Priority = 0;
        }
    }
}
