/*
 * Stops the running conversation the first time a collider tagged "Dialog" enters this trigger,
 * then disables itself.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;


namespace VeldeFen.Highwater.UI.Dialog
{
    public class KillAnyDialog : MonoBehaviour
    {
        #region Core
        private void OnTriggerEnter(Collider other)
        {
            // Trigger events still reach disabled components, hence this check.
            if(!enabled || !other.CompareTag("Dialog"))
            {
                return;
            }

            DialogueManager.StopConversation();
            enabled = false;
            Debug.Log("Kill All dialogs!");
        }
        #endregion
    }
}
