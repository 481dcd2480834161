/*
 * Two settings-panel components for input bindings. KeyBindings decides, each time it is enabled,
 * whether the keyboard list or the gamepad list is shown, and picks the first focused object the
 * same way. It saves bindings whenever it is disabled, and it can reset every binding and then
 * redraw the row labels. KeyBindUIPanel shows a localized prompt that matches the current input
 * device and re-reads it whenever the language changes.
 */
using VeldeFen.Highwater.Inputs;
using VeldeFen.Library.Localization;
using VeldeFen.Library.UI;
using System;
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class KeyBindings : SettingsTab
    {
        [SerializeField] private GameObject firstToSelectGamepad;
        [SerializeField] private GameObject keyboardBindings;
        [SerializeField] private GameObject gamepadBindings;

        [SerializeField] private MoveScrollRect moveScrollRect;

        /// <summary>
        /// When a controller is in use the gamepad entry gets first focus, otherwise the inherited
        /// firstToSelect does.
        /// </summary>
        public override GameObject FirstToSelect => InputManager.IsControllerInUse ? firstToSelectGamepad : firstToSelect;

        private void Awake()
        {
            moveScrollRect.InitializeChildCount(17);
            moveScrollRect.InitializeChildSize(new(280, 100));
            moveScrollRect.InitializeParentSize(new(1200, 600));
        }

        private void OnEnable()
        {
            // The device is checked only on enable, so switching devices while the tab is open
            // does not swap the lists until it is re-enabled.
            keyboardBindings.gameObject.SetActive(!InputManager.IsControllerInUse);
            gamepadBindings.gameObject.SetActive(InputManager.IsControllerInUse);
        }

        private void OnDisable()
        {
            // Bindings are persisted every time the tab is hidden or destroyed.
            SettingsValues.SaveKeyBindings();
        }

        public void ResetAllControls()
        {
            SettingsValues.ResetAllBindings();
            // Rows are redrawn after the reset so they match it; by default
            // GetComponentsInChildren returns only active rows, so only the rows in the visible
            // list are refreshed.
            foreach (var row in GetComponentsInChildren<KeyBidingUI>())
                row.RefreshLabel();
        }
    }

    public class KeyBindUIPanel : UIPanel
    {
        [SerializeField] private TextMeshProUGUI label;

        private Action OnCancel;

        protected override void Awake()
        {
            base.Awake();
            // This handler is removed in OnDestroy so the localization singleton keeps no
            // reference to a destroyed panel.
            LocalizationManager.Instance.OnLanguageChange += SetMessage;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LocalizationManager.Instance.OnLanguageChange -= SetMessage;
        }

        private void SetMessage()
        {
            // The prompt key depends on the device in use at the moment of the call, not when the
            // panel opened.
            label.text = LocalizationManager.Instance.GetString(InputManager.IsControllerInUse ? "prompt_keybiding_PS" : "prompt_keybiding_KBM");
        }

        protected override void ClosePanel()
        {

        }

        public void SetText(string text, Action onCancel)
        {
            gameObject.SetActive(true);
            SetMessage();
        }
    }
}
