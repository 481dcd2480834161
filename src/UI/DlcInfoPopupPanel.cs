/*
 * Keeps a PlayerPrefs flag recording whether the DLC button animation has been shown. The
 * animation counts as pending until SetAnimationShown writes 1, and the flag persists across
 * sessions.
 */
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class DlcInfoPopupPanel : UIPanel
    {
        private const string ShowAnimationDlcButton = "DlcAnimButton";
        
        private const string DlcPopupShownParam = "DlcInfoPopupShown";
        
        public void Show()
        {
        }
        
        public void Close()
        {
        }
        
        public bool ShouldShowDlcAnimation()
        {
            // A missing key defaults to 0, which counts as not shown yet.
            return PlayerPrefs.GetInt(ShowAnimationDlcButton, 0) == 0;
        }
        
        public void SetAnimationShown()
        {
            PlayerPrefs.SetInt(ShowAnimationDlcButton, 1);
        }
    }
}
