/*
 * Asset that supplies keyboard key icons and short labels for input hints. GetSprite maps a fixed
 * set of key names to sprites and returns null for others. GetShortString gives the text to show
 * for a key, and returns an empty string when a sprite will stand for the key.
 */
using UnityEngine;

namespace VeldeFen.Highwater.UI.ControllerIcon
{
    [CreateAssetMenu(fileName = "KeyboardButtons", menuName = "Quatevia Tools/Keyboard button icons", order = 0)]
    public class KeyboardIconMap : ScriptableObject
    {
        [SerializeField] private Sprite arrowLeft;
        [SerializeField] private Sprite arrowRight;
        [SerializeField] private Sprite arrowUp;
        [SerializeField] private Sprite arrowDown;
        [SerializeField] private Sprite shift;
        [SerializeField] private Sprite enter;
        [SerializeField] private Sprite tab;
        [SerializeField] private Sprite leftBracket;
        [SerializeField] private Sprite rightBracket;
        
        public string GetShortString(string fullString)
        {
            // Single-character keys are upper-cased, for example a becomes A.
            if(fullString.Length == 1)
            {
                return fullString.ToUpper();
            }

            if (fullString == "escape")
            {
                return "Esc";
            }
            
            // A key with an assigned sprite gets an empty label, so only the icon shows. If that
            // sprite field is unassigned, the key falls through to its upper-cased name, for
            // example shift gives SHIFT.
            var sprite = GetSprite(fullString);
            if (sprite != null)
            {
                return "";
            }
            
            // Any other name is shown upper-cased in full, for example space becomes SPACE.
            return fullString.ToUpper();
        }

        public Sprite GetSprite(string controlPath)
        {
            switch (controlPath)
            {
                case "upArrow": 
                    return arrowUp;
                case "downArrow":
                    return arrowDown;
                case "rightArrow":
                    return arrowRight;
                case "leftArrow":
                    return arrowLeft;
                case "shift":
                    return shift;
                case "tab":
                    return tab;
                case "leftBracket":
                    return leftBracket;
                case "rightBracket":
                    return rightBracket;
                case "enter":
                    return enter;
            }
            return null;
        }
    }
}
