/*
 * Asset holding groups of input actions, split into exploration and combat lists, whose members
 * must not share a keyboard key. IsBlocking looks at every group that contains the given action.
 * It reports true when another action in that group already has a binding whose display name, from
 * ControllerIconHint.GetBindingName, equals the proposed name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace VeldeFen.Highwater.UI.ControllerIcon
{
    [CreateAssetMenu(fileName = "KeyboardBindBlockingActions", menuName = "Quatevia Tools/Keyboard related action pairs", order = 0)]
    public class KeyboardBindBlockingActions : ScriptableObject
    {
        /// <summary>
        /// One group of actions that may not share a key with each other.
        /// </summary>
        [Serializable]
        public class ActionPair
        {
            public List<InputActionReference> actionPairs;
        }

        [SerializeField]
        private List<ActionPair> explorationActionPairs;

        [SerializeField]
        private List<ActionPair> combatActionPairs;

        public bool IsBlocking(InputActionReference inputActionReference, string bindingName)
        {
            foreach (var data in explorationActionPairs)
            {
                // Groups without the action are ignored. Exploration groups are checked before
                // combat groups, and a match in either list returns true.
                if (data.actionPairs.Contains(inputActionReference))
                {
                    if (HasSameButton(data.actionPairs, inputActionReference, bindingName))
                    {
                        return true;
                    }
                }
            }

            foreach (var data in combatActionPairs)
            {
                if (data.actionPairs.Contains(inputActionReference))
                {
                    if (HasSameButton(data.actionPairs, inputActionReference, bindingName))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool HasSameButton(List<InputActionReference> actionList, InputActionReference inputActionReference, string bindingName)
        {
            foreach (var reference in actionList)
            {
                // Skips the action being rebound, by reference equality, so its own current
                // binding never counts as a clash.
                if (reference == inputActionReference)
                    continue;
                
                // Every binding of each other action is compared, and the first name match ends
                // the search with true.
                foreach( var binding in reference.action.bindings)
                {
                    if (ControllerIconHint.GetBindingName(binding) != bindingName)
                        continue;

                    return true;
                }
            }

            return false;
        }
    }
}
