/*
 * Touch-drag joystick for the camera: its background stays hidden and jumps to wherever the
 * pointer goes down, and its radius is shrunk by a serialized margin.
 */
using UnityEngine;
using UnityEngine.EventSystems;


namespace VeldeFen.Highwater.Inputs.Joystick
{
    public class CameraJoystick : global::Joystick
    {
        [SerializeField] private Vector2 dragAreaOffset;

        protected override void Start()
        {
            base.Start();
            background.gameObject.SetActive(false);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            background.anchoredPosition = ScreenPointToAnchoredPosition(eventData.position);
            offestPostion = background.position;
            base.OnPointerDown(eventData);
        }
        protected override void HandleInput(float magnitude, Vector2 normalised, Vector2 radius, Camera cam)
        {
        }

        protected override Vector2 GetRadius()
        {
            // Half the rect size minus the margin; a 400x300 rect with offset (20,10) gives
            // (180,140).
            return baseRect.sizeDelta / 2 - dragAreaOffset;
        }
    }
}
