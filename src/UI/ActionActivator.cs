/*
 * Raises OnSelect with this component's selectionIndex string. At least one subscriber is needed
 * before calling, because Invoke is called directly.
 */
using VeldeFen.Highwater.BattleSystem.Core;
using System;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class ActionActivator : MonoBehaviour
    {
        public string selectionIndex;
        public IActivate activate;
        public event Action<string> OnSelect;
        public void OnActionSelect()
        {
            OnSelect.Invoke(selectionIndex);
        }
    }
}
