// Stand-in for Pixel Crushers Dialogue System: the dialogue database (actors, quests, variables, conversations) a caller fills.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueDatabase : ScriptableObject
    {
        public List<Actor> actors = new List<Actor>();
        public List<Item> items = new List<Item>();
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();
        public Emphasis[] emphasisSettings =
        {
            new Emphasis { color = Color.white }, new Emphasis { color = Color.red },
            new Emphasis { color = Color.green }, new Emphasis { color = Color.blue }
        };

        public Conversation GetConversation(string conversationTitle)
        {
            return conversations.Find(c => c.Title == conversationTitle);
        }

        public Conversation GetConversation(int conversationID)
        {
            return conversations.Find(c => c.id == conversationID);
        }

        public Actor GetActor(int id)
        {
            return actors.Find(a => a.id == id);
        }

        public Item GetItem(string itemName)
        {
            return items.Find(i => i.Name == itemName);
        }
    }

    public class DatabaseManager
    {
        /// <summary>
        /// Always a new, empty database that a caller fills; the Dialogue System takes its default
        /// database from the one assigned to the Dialogue Manager.
        /// </summary>
        public DialogueDatabase DefaultDatabase { get; } = new DialogueDatabase();
    }

    [System.Serializable]
    public class Actor
    {
        public int id;
        /// <summary>
        /// Plain fields here; in the Dialogue System, Name, Title, DialogueText and similar values
        /// are properties read from each asset's fields list.
        /// </summary>
        public string Name;
        public bool IsPlayer;
        public Sprite portrait;
    }

    /// <summary>An item or quest; State is a quest's initial state.</summary>
    [System.Serializable]
    public class Item
    {
        public string Name;
        public string DisplayName;
        public string Description;
        public QuestState State;
    }

    [System.Serializable]
    public class Variable
    {
        public string Name;
        public object InitialValue;
    }

    [System.Serializable]
    public class Conversation
    {
        public int id;
        public string Title;
        public int ActorID;
        public int ConversantID;
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();

        public DialogueEntry GetDialogueEntry(int dialogueEntryID)
        {
            return dialogueEntries.Find(e => e.id == dialogueEntryID);
        }

        public DialogueEntry GetDialogueEntry(string title)
        {
            return dialogueEntries.Find(e => e.Title == title);
        }
    }

    [System.Serializable]
    public class DialogueEntry
    {
        public int id;
        public int ActorID;
        public int ConversantID;
        public string Title;
        public string DialogueText;
        public string Sequence;
        public string conditionsString;
        public string userScript;
        public List<Link> outgoingLinks = new List<Link>();
    }

    [System.Serializable]
    public class Link
    {
        public int destinationConversationID;
        public int destinationDialogueID;
    }
}
