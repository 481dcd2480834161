/*
 * Extends the Dialogue System's standard dialogue UI with a vignette panel, shown or hidden by
 * setting its Animator's "Visible" bool, whose hash is computed once for all instances.
 */
using VeldeFen.Highwater.Game.Characters;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace VeldeFen.Highwater.UI.Dialog
{
    public class HWStandardDialogUI : StandardDialogueUI
    {
        #region Variables
        [HeaderAttribute("Vigenette")]
        [SerializeField] private Animator vignettePanel;

        private static readonly int _VISIBLE = Animator.StringToHash("Visible");
        #endregion

        #region Core
        public void EnableVignette(bool enable)
        {
            vignettePanel.SetBool(_VISIBLE, enable);
        }
        #endregion
    }
}
