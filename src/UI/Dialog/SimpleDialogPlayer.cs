/*
 * A dialog responder that starts its activation trigger with no actor and leaves display settings
 * unchanged.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Dialog
{
    public class SimpleDialogPlayer : DialogResponder
    {
        #region Core

        public override void StartDialogManually()
        {
            activationTriger.TryStart(null);
        }
        #endregion
    }
}
