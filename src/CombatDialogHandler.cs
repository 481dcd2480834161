/*
 * Abstract base for combat dialogue handlers: Start finds the FlavourDialogResponder and loads its
 * conversation from the default dialogue database, and subclasses look up entry IDs in it.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.UI.Dialog;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(FlavourDialogResponder))]
public abstract class CombatDialogHandler : MonoBehaviour
{
    // dialogResponder
    protected FlavourDialogResponder dialogResponder;

    // DialogConversation
    protected Conversation conversation;

    /// <summary>
    /// Start is called before the first frame update
    /// </summary>
    void Start()
    {
        TryGetComponent(out dialogResponder);

        // This depends on the previous line having found the responder; RequireComponent makes
        // sure the component exists.
        conversation = DialogueManager.DatabaseManager.DefaultDatabase.GetConversation(dialogResponder.GetDialogTrigger.conversation);
    }

    /// <summary>
    /// Works only after Start has loaded the conversation.
    /// </summary>
    protected int GetEntryId(string entry)
    {
        return conversation.GetDialogueEntry(entry).id;
    }
}
