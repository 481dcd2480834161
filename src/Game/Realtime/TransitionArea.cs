/*
 * Abstract base for areas that a boat or character crosses, gated by quests. Through IInteractable
 * it allows interaction whenever the subclass's IsReadyForDocking says so, and executing sets
 * every conclusion quest to Success. Character follows the party leader through
 * LevelManager.OnLeaderChanged between Start and OnDestroy. AreQuestsDone filters mandatory quests
 * by currentDockingStatus and records an unfinished one in currentQuest. Subclasses report through
 * the static NearBy and AreaInteraction events.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Game.Realtime.Docks;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public abstract class TransitionArea : MonoBehaviour, IInteractable
    {
#region Static properties

        /// <summary>
        /// Whenever quests are interacted with, pass the quest along. Used for NPCs and Observables, for example.
        /// </summary>
        public static event Action<QuestConversationItem> QuestSuccess;
        
        /// <summary>
        /// Static, so one subscription hears every area; the sender is passed as the first
        /// argument.
        /// </summary>
        public static event Action<TransitionArea, bool> NearBy;
        public static event Action<TransitionArea, string, DockingStatus?> AreaInteraction;
        /// <summary>
        /// Shared by all areas; the field is readonly but its entries can still be changed.
        /// </summary>
        public static readonly Dictionary<string, String> CharacterTransitionConditions = new Dictionary<string, String>()
        {
            { "SuicidalInParty", "Enemy/Suicidal Guard" },
            { "Dlc_Aftermath_Drive_PriestInParty", "Party/Priest" },
        };

#endregion

#region SerializeField
        
        [Tooltip("Set depending quests in order to be able to transition from one area to another, leave empty if there is no dependency from quests")]
        [SerializeField]
        private List<QuestConversationItem> mandatoryQuests = new();

        [Tooltip("Set quests to conclude when passing trough this area")]
        [SerializeField]
        private List<QuestConversationItem> conclusionQuests = new();
        
        protected bool shouldIgnoreNextWater;
        protected bool lastCheckResult;
        protected bool lastShouldShowWater = true;

        /// <summary>
        /// Null means no docking status, and AreQuestsDone then checks every mandatory quest.
        /// </summary>
        protected DockingStatus? currentDockingStatus;

#endregion


#region Public properties

        public QuestConversationItem currentQuest => _currentQuest;

        public IDockable Boat
        {
            get;
            set;
        }

        /// <summary>
        /// Whoever is currently the party leader, or just the character that has interacted with this area.
        /// </summary>
        public IDockable Character
        {
            get;
            set;
        }

        #endregion Public properties

#region Unity lifecycle

        private void Start()
        {
            // Character stays null until the first leader change after this subscription.
            LevelManager.OnLeaderChanged += OnLeaderChanged;
        }

        private void OnDestroy()
        {
            LevelManager.OnLeaderChanged -= OnLeaderChanged;
        }
        
#endregion

#region Static methods

        private QuestConversationItem _currentQuest;
        
#endregion
        protected virtual void OnLeaderChanged(PlayableCharacterController obj)
        {
            Character = obj;
        }
        
        /// <summary>
        /// playerOnGround is ignored; readiness is left entirely to the subclass.
        /// </summary>
        public bool CanInteractWith(bool playerOnGround)
        {
            return IsReadyForDocking();
        }

        /// <summary>
        /// Overrides must call this base method to keep conclusion quests being completed.
        /// </summary>
        public virtual void ExecuteInteraction()
        {
            ConcludeQuest();
        }
        

        public virtual bool IsInstantInteraction()
        {
            return true;
        }

        public Vector2 GetOffset()
        {
            return Vector2.zero;
        }

        public void SwitchBlinking(bool show)
        {
        }

        public Vector3 GetInteractionPosition()
        {
            return transform.position;
        }

        public int GetGameObjectInstanceId()
        {
            return gameObject.GetInstanceID();
        }

        public void Highlight(bool show)
        {
        }

        /// <summary>
        /// AreQuestsDone tells the TransitionArea if the boat or character (whiskey) entered an area and if the character has done the mandatory quests.
        /// Depending on the quest type, area type and docking status it can populate a quest that is not done yet.
        /// </summary>
        public bool AreQuestsDone()
        {
            bool allQuestsFinished = true;

            mandatoryQuests.ForEach(q =>
            {
                bool shouldCheck = true;
                if (currentDockingStatus.HasValue)
                {
                    // E.g. a Ground quest is skipped while the status is BoatInDockArea and a
                    // Water quest while it is CharacterInDockArea; every other pairing is checked.
                    shouldCheck = !((q.questArea == QuestArea.Ground && currentDockingStatus == DockingStatus.BoatInDockArea) ||
                                    (q.questArea == QuestArea.Water && currentDockingStatus == DockingStatus.CharacterInDockArea));
                }

                if (shouldCheck)
                {
                    if (!QuestLog.IsQuestSuccessful(q.quest))
                    {
                        // The last unfinished quest in list order wins, and _currentQuest is never
                        // cleared, so it keeps its old value when everything is done.
                        _currentQuest = q;
                        allQuestsFinished = false;
                    }
                }
            });

            return allQuestsFinished;
        }
        
        /// <summary>
        /// Ignores quest area and docking status and stops at the first unfinished quest; an empty
        /// list gives true.
        /// </summary>
        public bool AreAllQuestsDoneSimpleCheck()
        {
            for (int i = 0; i < mandatoryQuests.Count; i++)
            {
                if (!QuestLog.IsQuestSuccessful(mandatoryQuests[i].quest))
                    return false;
            }
            
            return true;
        }

        protected abstract bool IsReadyForDocking();

        protected void OnNearBy(TransitionArea area, bool isReady)
        {
            NearBy?.Invoke(area, isReady);
        }

        protected void OnAreaInteraction(TransitionArea area, string msg, DockingStatus? dockingStatus )
        {
            AreaInteraction?.Invoke(area, msg, dockingStatus);
        }
        
        public void ConcludeQuest()
        {
            // Sets every conclusion quest to Success on each call, including quests already marked
            // successful.
            conclusionQuests.ForEach(q =>
            {
                QuestLog.SetQuestState(q.quest, QuestState.Success);
            });
        }
    }
}
