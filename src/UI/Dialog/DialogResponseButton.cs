/*
 * Writes a response button's label from formatted text, applying ThaiFontAdjuster for Thai, and
 * colours it with the first emphasis colour or defaultColor when there is none; null input leaves
 * the button unchanged.
 */
using VeldeFen.Highwater.UI.Settings;
using VeldeFen.Library.Localization;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VeldeFen.Highwater.UI.Dialog
{
    public class DialogResponseButton : StandardUIResponseButton
    {
        public override void SetFormattedText(FormattedText formattedText)
        {
            if (formattedText == null) return;
            var text = UITools.GetUIFormattedText(formattedText);
            if (LocalizationManager.Instance.currentLanguage == SystemLanguage.Thai)
            {
                text = ThaiFontAdjuster.Adjust(text);
            }
            this.text = text;
            SetColor((formattedText.emphases.Length > 0) ? formattedText.emphases[0].color : defaultColor);
        }
    }

}
