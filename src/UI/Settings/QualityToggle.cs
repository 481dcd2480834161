/*
 * A two-state quality switch: on maps to quality level 0 and off maps to level 1. The level is
 * applied and then announced through the static event, and Awake hides the object at once.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public class QualityToggle : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;

        public static event Action<int> OnQualityChanged;

        private void Awake()
        {
            gameObject.SetActive(false);
        }

        public void OnValueChange(bool value)
        {
            QualitySettings.SetQualityLevel(value ? 0 : 1);
            OnQualityChanged?.Invoke(value ? 0 : 1);
        }
    }
}
