/*
 * Marks a settings tab and exposes the object to focus first when the tab is shown.
 */
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class SettingsTab : MonoBehaviour
    {
        [SerializeField]
        protected GameObject firstToSelect;

        public virtual GameObject FirstToSelect { get => firstToSelect; }
    }
}
