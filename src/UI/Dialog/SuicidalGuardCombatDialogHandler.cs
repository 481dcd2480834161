/*
 * Starts single lines of a guard's combat conversation by setting the inherited responder's start
 * entry to the ID GetEntryId returns for a key, then starting it manually. The shown flags belong
 * to each instance and are never reset, so the cover, shield and did-nothing lines play once per
 * handler, while the stone-throwing line plays on every call.
 */
namespace VeldeFen.Highwater.UI.Dialog
{
    public class SuicidalGuardCombatDialogHandler : CombatDialogHandler
    {
        private bool behindCoverShown;
        private bool behindShieldShown;
        private bool didNothingWithShieldShown;

        public void ShowOnBehindCover()
        {
            if (!behindCoverShown)
            {
                dialogResponder.GetDialogTrigger.startConversationEntryID = GetEntryId("BehindCover");
                dialogResponder.StartDialogManually();

                // The flag is set whether or not the dialog actually began.
                behindCoverShown = true;
            }
        }

        public void ShowOnStoneThrowing()
        {
            dialogResponder.GetDialogTrigger.startConversationEntryID = GetEntryId("ThrowStone");
            dialogResponder.StartDialogManually();
        }

        public void ShowOnBehindShield()
        {
            if (!behindShieldShown)
            {
                dialogResponder.GetDialogTrigger.startConversationEntryID = GetEntryId("BehindShield");
                dialogResponder.StartDialogManually();

                behindShieldShown = true;
            }
        }

        public void ShowDidNothingWithShield()
        {
            if (!didNothingWithShieldShown)
            {
                dialogResponder.GetDialogTrigger.startConversationEntryID = GetEntryId("DidNothingWithShield");
                dialogResponder.StartDialogManually();

                didNothingWithShieldShown = true;
            }
        }
    }
}
