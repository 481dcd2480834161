/*
 * Gates an elevator interaction on being on the ground and on quest progress, then chains
 * cinematics once used: the elevator cinematic first, then an optional conditional cinematic, then
 * the up cinematic. Using it disables the component, which ends its proximity checks.
 */
using VeldeFen.Highwater.Cinematics;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class HightowerElevator : Interactable
    {
        [Header("Cinematics")]
        [SerializeField]
        private CinematicPlayer elevator;

        [SerializeField]
        private ConditionalCinematic optional;

        [SerializeField]
        private CinematicPlayer upCinematic;

        [SerializeField]
        private bool ignoreQuestConditions;

        public override bool CanInteractWith(bool playerOnGround)
        {
            // Off the ground the result is false. On the ground, ignoreQuestConditions gives true;
            // otherwise every related quest must be in Success with the mandatory quest active, or
            // the base reminder-conversation check must pass.
            return playerOnGround
                ? ignoreQuestConditions ? true : (RelatedQuestsCompleted() && QuestLog.IsQuestActive(mandatoryQuest.quest)) || base.CanInteractWith(true)
                : false;
        }
        
        public override void Start()
        {
            base.Start();
            StartCoroutine(PeriodicCharacterCheck());
        }

        public override void ExecuteInteraction()
        {
            base.ExecuteInteraction();
            // Disabling the component ends the PeriodicCharacterCheck loop, so the elevator stops
            // reporting proximity after one use; its prompt is cleared as it switches off.
            enabled = false;
            TurningOff();

            PlayCinematics();
        }

        private void PlayCinematics()
        {
            elevator.OnCinematicFinished += ElevatorFinished;
            elevator.Play();
            
        }

        private void ElevatorFinished()
        {
            // Unhooking first keeps this handler from running again if the elevator cinematic is
            // played later.
            elevator.OnCinematicFinished -= ElevatorFinished;

            // If PlayWithCallback returns true, the up cinematic waits for that callback;
            // otherwise it plays right away.
            if (optional != null && optional.PlayWithCallback(PlayUpCinematic)) return;
            
            PlayUpCinematic();
        }

        private void PlayUpCinematic()
        {
            upCinematic.Play();
        }
    }
}
