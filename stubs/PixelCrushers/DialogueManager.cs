// Stand-in for Pixel Crushers Dialogue System: DialogueManager, DialogueSystemController, DisplaySettings, Localization; runs conversations.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DisplaySettings
    {
        public class SubtitleSettings
        {
            /// <summary>
            /// Only two modes here; the Dialogue System's ContinueButtonMode also has optional and
            /// menu-dependent modes such as Optional and NotBeforeResponseMenu.
            /// </summary>
            public enum ContinueButtonMode
            {
                Never,
                Always
            }

            public ContinueButtonMode continueButton = ContinueButtonMode.Always;
        }

        public SubtitleSettings subtitleSettings = new SubtitleSettings();
    }

    /// <summary>The dialogue manager's component; one lives on across scene loads.</summary>
    public class DialogueSystemController : MonoBehaviour
    {
        public DisplaySettings displaySettings = new DisplaySettings();
        public StandardDialogueUI dialogueUI;

        public event Action<Transform> conversationStarted;
        public event Action<Transform> conversationEnded;

        public string LastConversationStarted { get; internal set; }

        protected virtual void Awake()
        {
            // Always keeps a single controller and always survives scene loads; the Dialogue
            // System makes both depend on the Dialogue Manager's Allow Only One Instance and Don't
            // Destroy On Load settings.
            if (DialogueManager.current != null && DialogueManager.current != this)
            {
                Destroy(gameObject);
                return;
            }
            DialogueManager.current = this;
            DontDestroyOnLoad(gameObject);
        }

        protected virtual void OnDestroy()
        {
            if (DialogueManager.current != this) return;
            DialogueManager.current = null;
            DialogueManager.StopConversation();
        }

        internal void RaiseConversationStarted(Transform actor)
        {
            conversationStarted?.Invoke(actor);
        }

        internal void RaiseConversationEnded(Transform actor)
        {
            conversationEnded?.Invoke(actor);
        }
    }

    public static class DialogueManager
    {
        /// <summary>
        /// Fixed here; the Dialogue System reads minimum seconds and characters per second from the
        /// subtitle settings, whose defaults are these values.
        /// </summary>
        private const float MinSubtitleSeconds = 2f;
        private const float SubtitleCharsPerSecond = 30f;

        internal static DialogueSystemController current;
        private static Conversation conversation;
        private static Transform actor, conversant;
        private static Subtitle subtitle;
        private static bool awaitingResponse;

        public static DialogueSystemController instance
        {
            get
            {
                if (current == null) current = UnityEngine.Object.FindObjectOfType<DialogueSystemController>();
                return current;
            }
        }

        public static DatabaseManager databaseManager { get; } = new DatabaseManager();

        public static DatabaseManager DatabaseManager => databaseManager;

        public static DisplaySettings DisplaySettings => instance.displaySettings;

        public static StandardDialogueUI standardDialogueUI
        {
            get
            {
                var controller = instance;
                if (controller == null) return null;
                if (controller.dialogueUI == null) controller.dialogueUI = UnityEngine.Object.FindObjectOfType<StandardDialogueUI>();
                return controller.dialogueUI;
            }
        }

        public static bool isConversationActive => conversation != null;

        /// <summary>Sets the variables and quests back to the databases' initial values.</summary>
        public static void ResetDatabase()
        {
            DialogueLua.ResetDatabase();
        }

        public static void SetLanguage(string language)
        {
            // Only stores the code; the Dialogue System's SetLanguage also passes it to the UI
            // localization manager and refreshes localized UI text.
            Localization.language = language;
        }

        public static void StartConversation(string title, Transform actor, Transform conversant, int initialDialogueEntryID = -1)
        {
            var database = databaseManager.DefaultDatabase;
            var started = database.GetConversation(title);
            if (started == null)
            {
                Debug.LogWarning("Dialogue System: Conversation '" + title + "' not found in database.");
                return;
            }
            if (isConversationActive)
            {
                Debug.LogWarning("Dialogue System: Another conversation is already active. Not starting '" + title + "'.");
                return;
            }
            var entry = (initialDialogueEntryID > 0 ? started.GetDialogueEntry(initialDialogueEntryID) : null)
                        ?? started.GetDialogueEntry(0) ?? (started.dialogueEntries.Count > 0 ? started.dialogueEntries[0] : null);
            if (entry == null) return;
            conversation = started;
            DialogueManager.actor = actor;
            DialogueManager.conversant = conversant;
            subtitle = null;
            awaitingResponse = false;
            var controller = instance;
            if (controller != null)
            {
                controller.LastConversationStarted = title;
                controller.RaiseConversationStarted(actor);
            }
            if (conversation != started) return;
            standardDialogueUI?.Open();
            GoTo(entry);
        }

        public static void StopConversation()
        {
            if (conversation == null) return;
            conversation = null;
            subtitle = null;
            awaitingResponse = false;
            standardDialogueUI?.Close();
            instance?.RaiseConversationEnded(actor);
        }

        /// <summary>The player continued past the current subtitle.</summary>
        internal static void Continue()
        {
            if (subtitle == null || awaitingResponse) return;
            FollowLinks(subtitle.dialogueEntry);
        }

        internal static void Choose(Response response)
        {
            if (!awaitingResponse || response?.destinationEntry == null) return;
            awaitingResponse = false;
            standardDialogueUI?.HideResponses();
            GoTo(response.destinationEntry);
        }

        private static void GoTo(DialogueEntry entry)
        {
            if (!conversation.dialogueEntries.Contains(entry))
            {
                conversation = databaseManager.DefaultDatabase.conversations.Find(c => c.dialogueEntries.Contains(entry)) ?? conversation;
            }
            var running = conversation;
            Lua.Run(entry.userScript);
            if (conversation != running) return;
            if (string.IsNullOrEmpty(entry.DialogueText))
            {
                FollowLinks(entry);
                return;
            }
            var line = subtitle = new Subtitle
            {
                speakerInfo = GetCharacterInfo(entry.ActorID),
                listenerInfo = GetCharacterInfo(entry.ConversantID),
                formattedText = FormattedText.Parse(entry.DialogueText),
                sequence = entry.Sequence ?? string.Empty,
                dialogueEntry = entry
            };
            standardDialogueUI?.ShowSubtitle(line);
            var controller = instance;
            if (controller != null && controller.displaySettings.subtitleSettings.continueButton == DisplaySettings.SubtitleSettings.ContinueButtonMode.Never)
            {
                controller.StartCoroutine(ContinueAfter(line, Mathf.Max(MinSubtitleSeconds, line.formattedText.text.Length / SubtitleCharsPerSecond)));
            }
        }

        private static IEnumerator ContinueAfter(Subtitle line, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (subtitle == line) Continue();
        }

        private static void FollowLinks(DialogueEntry entry)
        {
            var database = databaseManager.DefaultDatabase;
            var npcEntries = new List<DialogueEntry>();
            var responses = new List<Response>();
            foreach (var link in entry.outgoingLinks)
            {
                var destination = database.GetConversation(link.destinationConversationID)?.GetDialogueEntry(link.destinationDialogueID);
                if (destination == null || !Lua.IsTrue(destination.conditionsString)) continue;
                if (database.GetActor(destination.ActorID)?.IsPlayer == true)
                {
                    responses.Add(new Response(FormattedText.Parse(destination.DialogueText), destination));
                }
                else
                {
                    npcEntries.Add(destination);
                }
            }
            if (npcEntries.Count > 0)
            {
                // The first valid NPC link wins, in list order; the Dialogue System first keeps
                // only the valid links of the highest priority.
                GoTo(npcEntries[0]);
            }
            else if (responses.Count > 0 && standardDialogueUI != null)
            {
                awaitingResponse = true;
                standardDialogueUI.ShowResponses(subtitle, responses.ToArray(), 0);
            }
            else
            {
                StopConversation();
            }
        }

        private static CharacterInfo GetCharacterInfo(int actorID)
        {
            var actorAsset = databaseManager.DefaultDatabase.GetActor(actorID);
            // Only the conversation's actor ID maps to the actor transform and every other ID to
            // the conversant; the Dialogue System also finds other participants' transforms by
            // registered or scene name.
            return new CharacterInfo
            {
                id = actorID,
                nameInDatabase = actorAsset?.Name ?? string.Empty,
                Name = actorAsset?.Name ?? string.Empty,
                isNPC = actorAsset == null || !actorAsset.IsPlayer,
                transform = actorID == conversation.ActorID ? actor : conversant,
                portrait = actorAsset?.portrait
            };
        }
    }

    public static class Localization
    {
        public static string language { get; set; } = string.Empty;

        public static string GetLanguage(SystemLanguage systemLanguage)
        {
            switch (systemLanguage.ToString())
            {
                case "German": return "de";
                case "French": return "fr";
                case "Spanish": return "es";
                case "Italian": return "it";
                case "Polish": return "pl";
                case "Portuguese": return "pt";
                case "Russian": return "ru";
                case "Turkish": return "tr";
                case "Thai": return "th";
                case "Japanese": return "ja";
                case "Korean": return "ko";
                case "Chinese":
                case "ChineseSimplified": return "zh";
                case "ChineseTraditional": return "zh-TW";
                case "Unknown": return string.Empty;
                default: return "en";
            }
        }
    }
}

namespace PixelCrushers.DialogueSystem.Wrappers
{
    public class DialogueSystemController : PixelCrushers.DialogueSystem.DialogueSystemController
    {
    }
}
