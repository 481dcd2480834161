using TMPro;
using UnityEngine;

namespace VeldeFen.Library.UI
{
    /// <summary>
    /// Base of a settings dropdown: subclasses fill the options and handle the chosen index.
    /// </summary>
    public abstract class DropDownController : MonoBehaviour
    {
        [SerializeField] protected TMP_Dropdown dropdown;

        protected virtual void Awake()
        {
            dropdown.onValueChanged.AddListener(OnValueSelected);
        }

        protected abstract void SetOptions();

        public abstract void OnValueSelected(int value);
    }
}
