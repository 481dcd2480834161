/*
 * Shows its TextMeshPro text only while InputManager reports neither keyboard nor controller in
 * use, checking again each time the object is enabled and on every InputUser change event.
 */
using VeldeFen.Highwater.Inputs;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.Users;

namespace VeldeFen.Highwater.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class DisableTextIfPC : MonoBehaviour
    {
        private TextMeshProUGUI tmp;
        
        private void Awake()
        {
            // The handler is added in Awake and removed in OnDestroy, so device changes update the
            // text for the object's whole lifetime, even while it is disabled.
            InputUser.onChange += OnInputUserChanged;
            TryGetComponent(out tmp);
        }
        
        private void OnDestroy()
        {
            InputUser.onChange -= OnInputUserChanged;
        }
        
        private void OnEnable()
        {
            RefreshImage();
        }
        
        private void RefreshImage()
        {
            tmp.enabled = !InputManager.IsKeyboardInUse && !InputManager.IsControllerInUse;
        }
        
        private void OnInputUserChanged(InputUser user, InputUserChange change, UnityEngine.InputSystem.InputDevice arg3)
        {
            RefreshImage();
        }
    }
}
