// Stand-in for TMPro (TextMeshPro): TMP_Dropdown keeps its options and chosen index.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text) => this.text = text;

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public void SetValueWithoutNotify(int input) => m_Value = Mathf.Clamp(input, 0, Mathf.Max(0, options.Count - 1));

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }

        /// <summary>
        /// This only appends the options. TMP_Dropdown also refreshes its shown caption, which this
        /// stub does not have.
        /// </summary>
        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
                this.options.Add(new OptionData(option));
        }
    }
}
