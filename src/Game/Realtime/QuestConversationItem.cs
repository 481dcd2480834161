/*
 * Serializable quest settings for an interactable. FormerlySerializedAs keeps data saved under the
 * older capitalised field names loading into these fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using PixelCrushers.DialogueSystem;

namespace VeldeFen.Highwater.Game.Realtime
{
    [Serializable]
    public class QuestConversationItem
    {
        [FormerlySerializedAs("QuestArea")]
        [SerializeField]
        public QuestArea questArea;

        // Quest related to this object.
        [Tooltip("Quest related to this object")]
        [FormerlySerializedAs("Quest")]
        [SerializeField][QuestPopup]
        public string quest = string.Empty;

        [Tooltip("Conversation to start. Leave blank for no conversation.")]
        [FormerlySerializedAs("Conversation")]
        [SerializeField][ConversationPopup]
        public string conversation = string.Empty;

        [FormerlySerializedAs("Entry")]
        [Tooltip("Entry to show on conversation start. Leave blank for no starting entry.")]
        [EntryPopup]
        public string entry = string.Empty;

        /// <summary>
        /// An empty list counts as all done. Interactable checks this list after setting its own
        /// quest to Success, so listing that quest here still lets questToUnlock activate.
        /// </summary>
        [Tooltip("All quest in related quest list need to be done including this one in order to activate locked quest")]
        [SerializeField][QuestPopup]
        public List<string> relatedQuests = new List<string>();

        /// <summary>
        /// Activated only if it is not already Active or Success.
        /// </summary>
        [Tooltip("Quest to unlock when all quests in related quests are success including this one")]
        [SerializeField][QuestPopup]
        public string questToUnlock = string.Empty;
    }
}
