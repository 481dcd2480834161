/*
 * Runs a row of tab buttons. Start gives each tab the two colours and the selection callback, then
 * selects the first tab. Selecting a tab clears every tab, marks the chosen one and reports its
 * array index to the callback given to Initialize.
 */
using System;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class TabHolder : MonoBehaviour
    {
        [SerializeField] private UiTabButton[] tabs;
        [SerializeField] private Color selectedColor;
        [SerializeField] private Color notSelectedColor;

        private Action<int> onTabSelected;

        public int TabCount => tabs.Length;
        
        public void SetTabActive(int id, bool active)
        {
            // Out-of-range ids are ignored.
            if (id < 0 || tabs.Length == 0 || id >= tabs.Length)
                return;
            tabs[id].gameObject.SetActive(active);
        }
        
        public void Initialize(Action<int> onTabSelected)
        {
            this.onTabSelected = onTabSelected;
        }
        
        private void Start()
        {
            for (var i = 0; i < tabs.Length; i++)
            {
                tabs[i].Initialize(selectedColor, notSelectedColor, OnTabSelected);
            }
            
            SelectFirst();
        }

        public void SelectFirst()
        {
            // Assumes at least one tab; SelectTab likewise expects a valid index.
            OnTabSelected(tabs[0]);
        }
        
        public void SelectTab(int index)
        {
            OnTabSelected(tabs[index]);
        }
        
        private void OnTabSelected(UiTabButton uiTab)
        {
            var index = 0;
            
            for (var i = 0; i < tabs.Length; i++)
            {
                tabs[i].SetSelected(false);
                if (tabs[i] == uiTab)
                {
                    // The index stays 0 when uiTab is not in the array, so the callback would then
                    // report 0.
                    index = i;
                }
            }
            
            uiTab.SetSelected(true);
            onTabSelected?.Invoke(index);
        }
    }
}
