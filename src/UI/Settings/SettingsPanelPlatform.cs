/*
 * Tabbed settings panel. The tab holder reports selections back to OnTabSelected, which shows one
 * tab and hands that tab's first selectable to the panel's focus logic. Secondary movement cycles
 * through the tabs with wraparound.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class SettingsPanelPlatform : UIPanel
    {
        [SerializeField]
        private TabHolder tabHolder;

        [SerializeField]
        private List<SettingsTab> settingsTabs;

        private int currentTab;

        protected override void Awake()
        {
            base.Awake();
            tabHolder.Initialize(OnTabSelected);
            OnTabSelected(0);
        }

        public void OnTabSelected(int id)
        {
            for (int i = 0; i < settingsTabs.Count; i++)
            {
                // Only the chosen tab stays active. An out-of-range id hides every tab and leaves
                // firstToFocus and currentTab unchanged.
                settingsTabs[i].gameObject.SetActive(i == id);

                if (i == id)
                {
                    firstToFocus = settingsTabs[i].FirstToSelect;
                    currentTab = id;
                }
            }

            SelectFirst();
        }

        public override void SecondaryMovement(float direction)
        {
            // Adding TabCount keeps the index non-negative: with 4 tabs, tab 0 and direction -1
            // give (0-1+4)%4 = 3.
            tabHolder.SelectTab((currentTab + (int)direction + tabHolder.TabCount) % tabHolder.TabCount);
        }

        protected override void ClosePanel()
        {
            base.ClosePanel();
            transform.parent.gameObject.SetActive(false);
        }
    }
}
