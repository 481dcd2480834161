// Stand-in for Pixel Crushers Dialogue System: DialogueSystemTrigger (starts a conversation on trigger enter or when asked).
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public enum DialogueSystemTriggerEvent
    {
        OnUse,
        OnTriggerEnter
    }

    public class DialogueSystemTrigger : MonoBehaviour
    {
        public DialogueSystemTriggerEvent trigger = DialogueSystemTriggerEvent.OnUse;
        [ConversationPopup] public string conversation = string.Empty;
        public Transform conversationActor;
        public Transform conversationConversant;
        public int startConversationEntryID = -1;

        protected virtual void OnTriggerEnter(Collider other)
        {
            if (enabled && trigger == DialogueSystemTriggerEvent.OnTriggerEnter) TryStart(other.transform);
        }

        /// <summary>Starts the conversation: the actor is conversationActor or the interactor, the conversant conversationConversant or this object.</summary>
        public void TryStart(Transform interactor)
        {
            if (string.IsNullOrEmpty(conversation)) return;
            DialogueManager.StartConversation(conversation, conversationActor != null ? conversationActor : interactor,
                conversationConversant != null ? conversationConversant : transform, startConversationEntryID);
        }
    }
}
