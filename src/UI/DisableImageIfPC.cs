/*
 * Enables its Image only when neither keyboard nor controller input is reported in use. It
 * rechecks on enable and whenever the input system reports a user or device change.
 */
using VeldeFen.Highwater.Inputs;
using UnityEngine;
using UnityEngine.InputSystem.Users;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    [RequireComponent(typeof(Image))]
    public class DisableImageIfPC : MonoBehaviour
    {
        private Image image;
        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the image keeps updating while the
            // component is disabled.
            InputUser.onChange += OnInputUserChanged;
            TryGetComponent<Image>(out image);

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
            image.enabled = !InputManager.IsKeyboardInUse && !InputManager.IsControllerInUse;
        }

        private void OnInputUserChanged(InputUser user, InputUserChange change, UnityEngine.InputSystem.InputDevice arg3)
        {
            RefreshImage();
        }
    }
}
