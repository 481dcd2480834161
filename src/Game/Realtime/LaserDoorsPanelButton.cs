/*
 * A panel that toggles the shared laser door colour. Pressing it raises a static event that
 * LaserDoorsManager answers, and the manager sets each button's animation by whether the colour it
 * controls is active.
 */
using System;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Sound;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class LaserDoorsPanelButton : Interactable
    {
        [SerializeField]
        private Animator switchAnimator;

        [SerializeField]
        private DoorType doorTypeInControl;

        public static event Action OnLaserDoorPanelButtonInteraction;

        private const string EVENT_REFERENCE = "event:/DLC 1/Button";
        
        public override bool CanInteractWith(bool playerOnGround)
        {
            return playerOnGround;
        }

        public override void Start()
        {
            base.Start();
            // Set before the check loop starts, so the full distance check is used from the first
            // frame.
            IgnoreInteractionVertically = false;
            StartCoroutine(PeriodicCharacterCheck());
        }

        public override void ExecuteInteraction()
        {
            OnLaserDoorPanelButtonInteraction?.Invoke();
            base.ExecuteInteraction();

            SoundManager.Play3DEvent(EVENT_REFERENCE, transform);
        }

        public void SwitchAnimator(DoorType doorType)
        {
            switchAnimator.SetBool(LaserDoorsManager.IsOpen, doorType == doorTypeInControl);
        }
    }
}
