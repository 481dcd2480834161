using VeldeFen.Highwater.UI.ControllerIcon;
using VeldeFen.Library.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    /// <summary>
    /// Rebinding button of one binding in the key-binding list: a click waits for the next control
    /// the player presses and stores it as the binding's override; escape cancels. A control that
    /// another action of its group already uses is refused and the previous binding stays.
    /// </summary>
    public class KeyBidingUI : ScrollMoveButton
    {
        [SerializeField] private Button button;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private KeyboardBindBlockingActions blockingActions;

        [HideInInspector] public InputActionReference actionReference;
        [HideInInspector] public string bindingId;

        private void Awake()
        {
            button.onClick.AddListener(StartRebind);
            OnMove += GetComponentInParent<MoveScrollRect>().OnButtonSelected;
        }

        /// <summary>
        /// Fields are filled in after instantiation, so the label is first drawn here.
        /// </summary>
        private void Start()
        {
            RefreshLabel();
        }

        public void SetScrollIndex(int index)
        {
            SetIndex(index);
        }

        private int BindingIndex => actionReference.action.bindings.IndexOf(x => x.id.ToString() == bindingId);

        public void RefreshLabel()
        {
            label.text = ControllerIconHint.GetBindingName(actionReference.action.bindings[BindingIndex]);
        }

        private void StartRebind()
        {
            var action = actionReference.action;
            var previous = action.bindings[BindingIndex].overridePath;
            var panel = FindObjectOfType<KeyBindUIPanel>(true);
            panel.SetText(label.text, null);
            // An enabled action cannot be rebound.
            action.Disable();
            action.PerformInteractiveRebinding(BindingIndex)
                .WithCancelingThrough("<Keyboard>/escape")
                .OnComplete(operation => FinishRebind(operation, panel, previous))
                .OnCancel(operation => FinishRebind(operation, panel, previous))
                .Start();
        }

        private void FinishRebind(InputActionRebindingExtensions.RebindingOperation operation, KeyBindUIPanel panel, string previous)
        {
            operation.Dispose();
            if (blockingActions.IsBlocking(actionReference, ControllerIconHint.GetBindingName(actionReference.action.bindings[BindingIndex])))
                actionReference.action.ApplyBindingOverride(BindingIndex, previous);
            actionReference.action.Enable();
            panel.gameObject.SetActive(false);
            RefreshLabel();
        }
    }
}
