/*
 * A quest-gated blocker. Using it runs a Lua condition: on success it plays the last-encounter
 * cinematic, disables its NavMeshObstacle and completes the quest; otherwise it plays the
 * first-encounter cinematic and stays in place.
 */
using VeldeFen.Highwater.Cinematics;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AI;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class QuestObstacle : Interactable
    {
        private NavMeshObstacle obstacle;

        [LuaConditionsWizard]
        [SerializeField]
        private string conditionToFinishQuest;

        [SerializeField]
        CinematicPlayer firstEncounter;

        [SerializeField]
        CinematicPlayer lastEncounter;

        [SerializeField]
        private bool noQuestObstacle;

        private bool hasObstacle;

        public override bool CanInteractWith(bool playerOnGround)
        {
            // With noQuestObstacle set, use on the ground is allowed as long as an enabled
            // obstacle exists, whatever the quest state.
            if(noQuestObstacle && playerOnGround && hasObstacle && obstacle.enabled)
            {
                return true;
            }
            
            // Otherwise it applies the same quest rule as the elevator: related quests done with
            // the mandatory quest active, or a reminder conversation set.
            return playerOnGround
                && ((RelatedQuestsCompleted() && QuestLog.IsQuestActive(mandatoryQuest.quest)) || base.CanInteractWith(true));
        }

        public override void Start()
        {
            base.Start();
            StartCoroutine(PeriodicCharacterCheck());
            hasObstacle = TryGetComponent(out obstacle);
        }

        public override void ExecuteInteraction()
        {
            base.ExecuteInteraction();
            InteractInternal();
        }

        private void InteractInternal()
        {
            if (Lua.IsTrue(conditionToFinishQuest))
            {
                RemovedObstacle();
            }
            else
            {
                PlayLocked();
            }
        }

        private void PlayLocked()
        {
            firstEncounter.Play();
        }

        private void RemovedObstacle()
        {
            lastEncounter.Play();
            if (hasObstacle)
            {
                obstacle.enabled = false;
            }
            QuestCompeted();
        }

        /// <summary>
        /// Counts as active when there is no obstacle component, or while the obstacle is still
        /// enabled.
        /// </summary>
        public bool IsActive => !hasObstacle || obstacle.enabled;

        
    }
}
