/*
 * A dialog responder that sets its start mode from isOptional: optional dialogs start on use and
 * keep the enter and exit triggers enabled, while others start on trigger entry with both
 * disabled.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Dialog
{
    public class InteractiveDialogueResponder : DialogResponder
    {
        [SerializeField]
        bool isOptional;
        [Header("Triggers"), SerializeField]
        DialogueSystemTrigger enterTrigger, exitTrigger;

        protected override void Init()
        {
            base.Init();
            exitTrigger.enabled = enterTrigger.enabled = isOptional;
            activationTriger.trigger = isOptional ? DialogueSystemTriggerEvent.OnUse : DialogueSystemTriggerEvent.OnTriggerEnter;
        }

        public override void StartDialogManually()
        {
            activationTriger.TryStart(null);
        }
    }
}
