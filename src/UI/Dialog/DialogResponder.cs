/*
 * Links one scene's dialogue trigger to camera, vignette and character staging. Start calls Init
 * before subscribing to the DialogueManager's conversation events, and each handler acts only when
 * the last started conversation matches the trigger's conversation. On start it raises the shared
 * game-state event, sets the continue-button mode and issues character go-to commands; on end it
 * waits a frame, then reverses the camera, vignette and positions. Subclasses supply
 * StartDialogManually and may override Init, IsShowVignette and ContinueMode.
 */
using Cinemachine;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Dialog
{
    public abstract class DialogResponder : MonoBehaviour
    {

        /// <summary>
        /// Static, so one subscription hears state changes from every responder.
        /// </summary>
        public static event Action<GameState> OnGameStateChanged;
        public event Action OnDialogStarted;
        public event Action OnDialogEnded;

        [SerializeField] protected CinemachineVirtualCamera dialogCamera;
        [SerializeField] private List<CharacterDialogPosition> characterPositions;
        [SerializeField] protected DialogueSystemTrigger activationTriger;
        protected HWStandardDialogUI hWStandardDialogUI;

        protected bool inFocus = false;

        [SerializeField]
        protected DialogInteractionEvents interactionEvents;

        private void Start()
        {
            Init();

            DialogueManager.instance.conversationStarted += OnConversationStarted;
            DialogueManager.instance.conversationEnded += OnConversationEnded;
        }

        private void OnDestroy()
        {

            // Skips unsubscribing when no manager instance exists.
            if (DialogueManager.instance == null) return;


            DialogueManager.instance.conversationStarted -= OnConversationStarted;
            DialogueManager.instance.conversationEnded -= OnConversationEnded;
        }

        void OnConversationStarted(Transform actor)
        {
            // Every responder receives every conversation event; this title check keeps other
            // conversations from triggering this one.
            if (DialogueManager.instance.LastConversationStarted == activationTriger.conversation)
            {
                if (IsShowVignette)
                {
                    OnGameStateChanged?.Invoke(GameState.Dialog);
                }
                ShowVigentte(IsShowVignette);
                // Writes the global display settings, so the mode applies to every subtitle until
                // something changes it.
                DialogueManager.DisplaySettings.subtitleSettings.continueButton = ContinueMode();
                DialogStarted(actor);
            }
        }

        void OnConversationEnded(Transform actor)
        {
            if (DialogueManager.instance.LastConversationStarted == activationTriger.conversation)
            {
                StartCoroutine(DelayedOnEnd(actor));
            }
        }

        private IEnumerator DelayedOnEnd(Transform actor)
        {
            // Waits one frame before the end work runs.
            yield return null;
            if (IsShowVignette)
            {
                OnGameStateChanged?.Invoke(GameState.Realtime);
            }
            ShowVigentte(false);
            DialogEnded(actor);
        }

        protected virtual void Init()
        {
            // Null when the dialogue UI is not an HWStandardDialogUI, in which case the vignette
            // calls throw.
            hWStandardDialogUI = DialogueManager.standardDialogueUI as HWStandardDialogUI;
        }

        private void SetCameraPriority(int priority)
        {
            if(dialogCamera != null)
            {
                dialogCamera.Priority = priority;
            }
        }

        public void ShowVigentte(bool show)
        {
            hWStandardDialogUI.EnableVignette(show);
        }

        protected virtual bool IsShowVignette
        {
            get
            {
                return true;
            }
        }

        protected virtual DisplaySettings.SubtitleSettings.ContinueButtonMode ContinueMode()
        {
            return DisplaySettings.SubtitleSettings.ContinueButtonMode.Always;
        }

        private void DialogStarted(Transform actor)
        {
            // Cinemachine activates the highest-priority virtual camera, so 1000 lets the dialog
            // camera take over and -5 at the end hands control back.
            SetCameraPriority(1000);
            OnDialogStarted?.Invoke();
            interactionEvents.OnConversationStared(actor);
            hWStandardDialogUI.EnableVignette(IsShowVignette);
            for (int i = 0; i < characterPositions.Count; i++)
            {
                characterPositions[i].IssueGoToCommand();
            }
        }

        private void DialogEnded(Transform actor)
        {
            SetCameraPriority(-5);
            OnDialogEnded?.Invoke();
            interactionEvents.OnConversationEnded(actor);
            for (int i = 0; i < characterPositions.Count; i++)
            {
                characterPositions[i].DialogFinished();
            }

        }
        public abstract void StartDialogManually();
        /// <summary>
        /// The default ignores the conversation name and starts the subclass's own dialog.
        /// </summary>
        public virtual void StartDialogManually(string conversation)
        {
            StartDialogManually();
        }
        public void StopAllConversations()
        {
            DialogueManager.StopConversation();
        }
    }
}
