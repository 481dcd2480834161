/*
 * Base for world objects that the lead character can approach and use. Start follows the current
 * leader through LevelManager.OnLeaderChanged, and subclasses that start PeriodicCharacterCheck
 * report near/far changes through the static NearBy event, which all instances share. Highlighting
 * rewrites only the alpha of each mesh's vertex colors, working from a copy cached in Awake. The
 * quest helpers read and set Dialogue System quest states through QuestLog, using the
 * mandatoryQuest settings.
 */
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Library.Utils;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.Game.Realtime
{
    public abstract class Interactable : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Vertex-color alpha values for the outline state; Awake starts meshes at OUTLINE_OFF, and
        /// Highlight switches between 0 and OUTLINE_OFF.
        /// </summary>
        protected const byte OUTLINE_OFF = 210;
        protected const byte OUTLINE_INTERACTION_BLOCKED = 180;
        protected const byte OUTLINE_INTERACTION_POSSIBLE = 0;

        public PlayableCharacterController LeadCharacter { get; set; }

        public BoatController Boat { get; set; }

        [SerializeField]
        private float nearByDistance = 2f;

        [Tooltip("Quest related to this interactable")]
        [SerializeField]
        public QuestConversationItem mandatoryQuest = new QuestConversationItem();

        [SerializeField]
        private Vector2 iconOffset;
        [SerializeField]
        protected Transform interactionPos;

        [SerializeField]
        protected List<MeshFilter> objectMeshes;

        [SerializeField]
        protected Transform InteractingTarget;

        /// <summary>
        /// One color array per entry of objectMeshes, in the same order; it keeps each vertex's RGB
        /// so that alpha-only rewrites don't lose it. It stays null when objectMeshes is empty.
        /// </summary>
        private Color32[][] colorsOfMeshes;
        private bool hasInteractionPosition;
        /// <summary>
        /// The last near/far value sent through NearBy, so that only changes are reported.
        /// </summary>
        private bool lastNearBy = false;

        [SerializeField][ConversationPopup]
        private string reminderConversation;

        
        public static readonly int MATERIAL_GLOW = Shader.PropertyToID("_ActiveGlow");

        public static event Action<IInteractable, bool> NearBy;
        public static event Action<QuestConversationItem> QuestSuccess;
        public static event Action<string> QuestActivated;
        public string ReminderConversation => reminderConversation;


        /// <summary>
        /// Selects which GeometryUtils check AreCloseEnough uses; LaserDoorsPanelButton sets it to
        /// false in its Start.
        /// </summary>
        protected bool IgnoreInteractionVertically { get; set; } = true;
        public static event Action<Interactable> OnInteractionExecute;
        protected virtual void Awake()
        {
            hasInteractionPosition = interactionPos != null;

            // With no meshes there is nothing to cache, and SetAllMeshColors then loops zero
            // times.
            if(objectMeshes.Count == 0) { return; }

            colorsOfMeshes = new Color32[objectMeshes.Count][];

            for (int j = 0; j < objectMeshes.Count; j++)
            {
                colorsOfMeshes[j] = new Color32[objectMeshes[j].mesh.vertexCount];

                for (int i = 0; i < colorsOfMeshes[j].Length; i++)
                {
                    // Meshes without vertex colors start from a zero color, so only the alpha ends
                    // up set.
                    Color32 oldColor = objectMeshes[j].mesh.colors32.Length == 0
                        ? new Color32()
                        : objectMeshes[j].mesh.colors32[i];
                    oldColor.a = OUTLINE_OFF;
                    colorsOfMeshes[j][i] = oldColor;
                }
                objectMeshes[j].mesh.colors32 = colorsOfMeshes[j];
            }
        }

        /// <summary>
        /// Retargets the distance check so that proximity follows whichever character now leads.
        /// </summary>
        private void OnLeaderChanged(PlayableCharacterController obj)
        {
            LeadCharacter = obj;
            InteractingTarget = LeadCharacter.transform;
        }

        public virtual void Start()
        {
            if (LeadCharacter != null)
                InteractingTarget = LeadCharacter.transform;
            LevelManager.OnLeaderChanged += OnLeaderChanged;
        }

        private void OnDestroy()
        {
           OnDestroyInternal();
        }

        /// <summary>
        /// Subclasses override this for cleanup; the base body removes the leader handler that
        /// Start added.
        /// </summary>
        protected virtual void OnDestroyInternal()
        {
            LevelManager.OnLeaderChanged -= OnLeaderChanged;
        }

        public int GetGameObjectInstanceId()
        {
            return gameObject.GetInstanceID();
        }

        public virtual void Highlight(bool show)
        {
            SetAllMeshColors(show ? (byte)0 : OUTLINE_OFF);
        }

        public virtual Vector3 GetInteractionPosition()
        {
            return hasInteractionPosition ? interactionPos.position : transform.position;
        }

        public virtual bool CanInteractWith(bool playerOnGround)
        {
            // True when reminderConversation differs from the empty string; subclasses OR this
            // into their own quest checks.
            return reminderConversation != string.Empty;
        }

        public virtual void ExecuteInteraction()
        {
            OnInteractionExecute?.Invoke(this);
        }

        public virtual bool IsInstantInteraction()
        {
            return false;
        }

        /// <summary>
        /// Writes one alpha into every vertex of every mesh while keeping the cached RGB, then
        /// pushes each array back to its mesh.
        /// </summary>
        protected void SetAllMeshColors(byte a)
        {
            for (int i = 0; i < objectMeshes.Count; i++)
            {
                for (int j = 0; j < colorsOfMeshes[i].Length; j++)
                {
                    Color32 col = colorsOfMeshes[i][j];
                    col.a = a;
                    colorsOfMeshes[i][j] = col;
                }
                objectMeshes[i].mesh.colors32 = colorsOfMeshes[i];
            }
        }

        /// <summary>
        /// Runs every frame while enabled, but only in Realtime state, and raises NearBy only when
        /// the near/far result flips, so listeners see transitions, not repeats.
        /// </summary>
        protected IEnumerator PeriodicCharacterCheck()
        {
            while(enabled)
            {
                if (LevelManager.CurrentGameState == GameState.Realtime && InteractingTarget != null)
                {
                    bool currentNearBy = AreCloseEnough();
                    // While CanInteractWith is false, no change is recorded, so lastNearBy keeps
                    // its previous value until interaction is allowed again.
                    if (CanInteractWith(true) && lastNearBy != currentNearBy)
                    {

                        lastNearBy = currentNearBy;
                        NearBy?.Invoke(this, currentNearBy);
                    }
                }

                yield return null;
            }
        }

        protected void TurningOff()
        {
            // Sends a final not-near for this object without touching lastNearBy, so listeners
            // aren't left holding a near state after the object switches off.
            NearBy?.Invoke(this, false);
        }

        private bool AreCloseEnough()
        {
            // Measures from InteractingTarget to GetInteractionPosition against nearByDistance,
            // choosing the GeometryUtils check by IgnoreInteractionVertically.
            return IgnoreInteractionVertically ? 
                GeometryUtils.AreCloseEnoughHorizontally(InteractingTarget.position, GetInteractionPosition(), nearByDistance) :
                GeometryUtils.AreCloseEnough(InteractingTarget.position, GetInteractionPosition(), nearByDistance);
        }

        protected virtual void QuestCompeted()
        {
            // An empty quest name means there is no quest to complete, so nothing changes and no
            // event fires.
            if (mandatoryQuest.quest == string.Empty) { return; }

            QuestLog.SetQuestState(mandatoryQuest.quest, QuestState.Success);
            // Checked after this quest is set to Success, so a related list that includes this
            // quest can pass now.
            if(RelatedQuestsCompleted())
            {
                ActivateQuest(mandatoryQuest.questToUnlock);
            }

            QuestSuccess?.Invoke(mandatoryQuest);
        }


        public bool RelatedQuestsCompleted()
        {
            // Counts the related quests in Success and compares that count with the list length.
            // With [A, B] and only A done, 1 != 2 gives false; an empty list gives 0 == 0, which
            // is true.
            return mandatoryQuest.relatedQuests.FindAll(q =>
                        QuestLog.GetQuestState(q) == QuestState.Success).Count ==
                    mandatoryQuest.relatedQuests.Count;
        }

        protected bool HasActiveQuest()
        {
            // An empty quest name counts as active.
            return mandatoryQuest.quest == String.Empty || QuestLog.GetQuestState(mandatoryQuest.quest) == QuestState.Active;
        }

        public void AssignQuest()
        {
            ActivateQuest(mandatoryQuest.quest);
        }

        protected void ActivateQuest(string quest)
        {
            // Only quests that are neither Active nor Success change, so repeat calls while a
            // quest is active don't raise QuestActivated again, and finished quests are not
            // reopened.
            if (QuestLog.GetQuestState(quest) != QuestState.Active && QuestLog.GetQuestState(quest) != QuestState.Success)
            {
                QuestLog.SetQuestState(quest, QuestState.Active);
                QuestActivated?.Invoke(quest);
            }
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(transform.position, nearByDistance);
        }
    }
}
