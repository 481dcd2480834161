/*
 * Movement joystick whose background is hidden until pressed. On a press it appears at the press
 * point, or at a fixed start spot when the lock setting is on, and it hides again on release. A
 * settings flag picks the left or right screen corner; this is reapplied on every press and on
 * each orientation-change event.
 */
using VeldeFen.Highwater.UI.Settings;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VeldeFen.Highwater.Inputs.Joystick
{
    public class FloatingJoystick: global::Joystick
    {
        private Vector2 startPos;

        private void Awake()
        {
            startPos = background.anchoredPosition;
            SetBackgroundPosition();
            JoyStickOrientation.OnOrientationChange += SetBackgroundPosition;
        }

        private void OnDestroy()
        {
            JoyStickOrientation.OnOrientationChange -= SetBackgroundPosition;
        }

        private void SetBackgroundPosition()
        {
            if (SettingsValues.GetJoystickOrientation())
            {
                transform.SetAsFirstSibling();
                // Left mode anchors to the bottom-left corner, draws first and keeps the start x
                // positive, so a start x of -150 becomes 150. Right mode mirrors this with a
                // negative x.
                background.anchorMax = background.anchorMin = Vector2.zero;
                startPos.x = Mathf.Abs(startPos.x);
            }
            else
            {
                background.anchorMax = background.anchorMin = Vector2.right;
                transform.SetAsLastSibling();
                startPos.x = -Mathf.Abs(startPos.x);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            SetBackgroundPosition();
            background.anchoredPosition = SettingsValues.GetLockJoystick() ? startPos : ScreenPointToAnchoredPosition(eventData.position);
            offestPostion = background.position;
            background.gameObject.SetActive(true);
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            background.gameObject.SetActive(false);
            base.OnPointerUp(eventData);
        }
        
        private void OnEnable()
        {
            background.gameObject.SetActive(false);
        }
    }
}
