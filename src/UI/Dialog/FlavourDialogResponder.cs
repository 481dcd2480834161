/*
 * A dialog responder whose start paths each set the Dialogue System's global continue-button mode
 * to Never before starting the activation trigger's conversation; its vignette is turned off.
 */
using PixelCrushers.DialogueSystem;
using static PixelCrushers.DialogueSystem.DisplaySettings.SubtitleSettings;

namespace VeldeFen.Highwater.UI.Dialog
{
    public class FlavourDialogResponder : DialogResponder
    {
        public DialogueSystemTrigger GetDialogTrigger => activationTriger;

        /// <summary>
        /// Starts the trigger directly with no actor instead of calling the base method.
        /// </summary>
        public override void StartDialogManually()
        {
            DialogueManager.DisplaySettings.subtitleSettings.continueButton = ContinueMode();
            activationTriger.TryStart(null);
        }

        public void SimpleStartDialog()
        {
            StartDialogManually();
        }

        public override void StartDialogManually(string conversation)
        {
            DialogueManager.DisplaySettings.subtitleSettings.continueButton = ContinueMode();
            this.activationTriger.conversation = conversation;
            base.StartDialogManually(conversation);
        }
        
        /// <summary>
        /// On a reference typed as this class, C# overload resolution picks this method even for a
        /// one-argument call, which resets the entry ID to 0; the one-parameter override is reached
        /// through the base type.
        /// </summary>
        public void StartDialogManually(string conversation, int startingEntry = 0)
        {
            DialogueManager.DisplaySettings.subtitleSettings.continueButton = ContinueMode();
            this.activationTriger.conversation = conversation;
            this.activationTriger.startConversationEntryID = startingEntry;
            base.StartDialogManually(conversation);
        }

        protected override bool IsShowVignette => false;

        protected override ContinueButtonMode ContinueMode()
        {
            return ContinueButtonMode.Never;
        }
    }
}
