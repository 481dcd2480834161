/*
 * Maps gamepad control paths to sprites held in a ScriptableObject asset, so UI hints can show
 * controller icons. The string overload resolves one path through a fixed switch and returns null
 * for any path it does not know. The list overload walks a sequence of paths. When useCombo is
 * set, it folds certain adjacent pairs into one combined icon; otherwise it uses the single-path
 * lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.UI.ControllerIcon
{
    /// <summary>
    /// Instances are created as assets from the editor's Create menu, and their sprites are
    /// assigned in the inspector. An unassigned field makes GetSprite return null for the matching
    /// path.
    /// </summary>
    [CreateAssetMenu(fileName = "ControllerButtons", menuName = "Quatevia Tools/Controller button icons", order = 0)]
    public class ControllerIconMap : ScriptableObject
    {
        /// <summary>
        /// Face buttons are named by position, matching the buttonSouth-style paths that GetSprite
        /// accepts.
        /// </summary>
        public Sprite buttonSouth;
        public Sprite buttonNorth;
        public Sprite buttonEast;
        public Sprite buttonWest;
        public Sprite startButton;
        public Sprite selectButton;
        public Sprite leftTrigger;
        public Sprite rightTrigger;
        public Sprite leftShoulder;
        public Sprite rightShoulder;

        public Sprite dpad;
        public Sprite dpadUp;
        public Sprite dpadDown;
        public Sprite dpadLeft;
        public Sprite dpadRight;

        public Sprite leftStick;
        public Sprite rightStick;
        public Sprite leftStickPress;
        public Sprite rightStickPress;

        /// <summary>
        /// Combined icons for a direction pair, returned for slash-joined pair paths such as
        /// dpad/left/right.
        /// </summary>
        public Sprite dpadLeftRight;
        public Sprite leftStickLeftRight;
        public Sprite rightStickLeftRight;
        public Sprite rightStickUpDown;
        public Sprite dpadUpDown;
        public Sprite leftStickUpDown;

        public Sprite rightStickUp;
        public Sprite rightStickDown;
        public Sprite rightStickLeft;
        public Sprite rightStickRight;

        public Sprite leftStickUp;
        public Sprite leftStickDown;
        public Sprite leftStickLeft;
        public Sprite leftStickRight;
        
        /// <summary>
        /// The result can be shorter than controlPath, because each folded pair yields one sprite.
        /// Unknown paths add null entries rather than being skipped.
        /// </summary>
        public List<Sprite> GetSprite(List<string> controlPath, bool useCombo)
        {
            var controlSprites = new List<Sprite>();
            for (var i = 0; i < controlPath.Count; i++) 
            {
                // Example with useCombo set: [dpad/left, dpad/right, buttonSouth] becomes
                // [dpadLeftRight, buttonSouth], because the pair at indexes 0 and 1 is folded into
                // one entry.
                if (useCombo)
                {
                    // Each rule needs a following element and matches the pair only in the order
                    // written. So [dpad/right, dpad/left] stays as two separate icons.
                    if (i < controlPath.Count - 1 && controlPath[i] == "dpad/left" && controlPath[i+1] == "dpad/right" )
                    {
                        controlSprites.Add(GetSprite("dpad/left/right"));
                        // Together with the loop's own increment, this steps past both halves of
                        // the pair.
                        i += 1;
                        continue;
                    }
                    else if (i < controlPath.Count - 1 && controlPath[i] == "leftStick/left" && controlPath[i+1] == "leftStick/right" )
                    {
                        controlSprites.Add(GetSprite("leftStick/left/right"));
                        i += 1;
                        continue;
                    }
                    else if (i < controlPath.Count - 1 && controlPath[i] == "rightStick/left" && controlPath[i+1] == "rightStick/right" )
                    {
                        controlSprites.Add(GetSprite("rightStick/left/right"));
                        i += 1;
                        continue;
                    }
                    else if (i < controlPath.Count - 1 && controlPath[i] == "rightStick/down" && controlPath[i+1] == "rightStick/up" )
                    {
                        controlSprites.Add(GetSprite("rightStick/up/down"));
                        i += 1;
                        continue;
                    }
                }
                
                // Reached when useCombo is false or when no pair rule matched at this index.
                controlSprites.Add(GetSprite(controlPath[i]));
            }

            return controlSprites;
        }

        public Sprite GetSprite(string controlPath)
        {
            // Matching is exact and case-sensitive. Trigger paths with and without the Button
            // suffix share one sprite.
            switch (controlPath)
            {
                case "buttonSouth":
                    return buttonSouth;
                case "buttonNorth":
                    return buttonNorth;
                case "buttonEast":
                    return buttonEast;
                case "buttonWest":
                    return buttonWest;
                case "start":
                    return startButton;
                case "select":
                    return selectButton;
                case "leftTrigger":
                    return leftTrigger;
                case "leftTriggerButton":
                    return leftTrigger;
                case "rightTrigger":
                    return rightTrigger;
                case "rightTriggerButton":
                    return rightTrigger;
                case "leftShoulder":
                    return leftShoulder;
                case "rightShoulder":
                    return rightShoulder;
                case "dpad":
                    return dpad;
                case "dpad/up":
                    return dpadUp;
                case "dpad/down":
                    return dpadDown;
                case "dpad/left":
                    return dpadLeft;
                case "dpad/right":
                    return dpadRight;
                case "leftStick":
                    return leftStick;
                case "rightStick":
                    return rightStick;
                case "leftStickPress":
                    return leftStickPress;
                case "rightStickPress":
                    return rightStickPress;

                case "dpad/left/right":
                    return dpadLeftRight;
                case "leftStick/left/right":
                    return leftStickLeftRight;
                case "rightStick/left/right":
                    return rightStickLeftRight;
                case "rightStick/up/down":
                    return rightStickUpDown;
                case "dpad/up/down":
                    return dpadUpDown;
                case "leftStick/up/down":
                    return leftStickUpDown;
                    
                case "rightStick/up":
                    return rightStickUp;
                case "rightStick/down":
                    return rightStickDown;
                case "rightStick/left":
                    return rightStickLeft;
                case "rightStick/right":
                    return rightStickRight;

                case "leftStick/up":
                    return leftStickUp;
                case "leftStick/down":
                    return leftStickDown;
                case "leftStick/left":
                    return leftStickLeft;
                case "leftStick/right":
                    return leftStickRight;
                    
            }
            // Null means this path has no icon, and the list overload passes that null on as an
            // entry.
            return null;
        }
    }
}
