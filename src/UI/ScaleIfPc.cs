/*
 * Scales this object by the serialized factor while a keyboard or controller is in use, and to 1
 * otherwise. The scale is rechecked on enable and on every input user change, with the handler
 * added in Awake and removed in OnDestroy.
 */
using VeldeFen.Highwater.Inputs;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;

namespace VeldeFen.Highwater.UI
{
    public class ScaleIfPc : MonoBehaviour
    {
        [SerializeField]
        private float scale;

        private void Awake()
        {
            InputUser.onChange += OnInputUserChanged;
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
            transform.localScale = (!InputManager.IsKeyboardInUse && !InputManager.IsControllerInUse ? 1f : scale) * Vector3.one;
        }

        private void OnInputUserChanged(InputUser user, InputUserChange change, InputDevice arg3)
        {
            RefreshImage();
        }
    }
}
