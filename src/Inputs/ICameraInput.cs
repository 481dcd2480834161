using UnityEngine;

namespace VeldeFen.Highwater.Inputs
{
    public interface ICameraInput
    {
        /// <summary>
        /// Rotate and Zoom both take a scroll delta, so their sign conventions follow the scroll
        /// input.
        /// </summary>
        void Rotate(float scrollDelta);
        void Zoom(float scrollDelta);
        void Move(Vector3 moveDelta);

        float GetPlaneY();

        /// <summary>
        /// Adjust camera position, but not the focus position
        /// </summary>
        void AdjustVerticalPosition(float y);

        /// <summary>
        /// IsInTransition reports a camera move still in progress.
        /// </summary>
        Vector3 FocusPosition { get; }
        bool IsInTransition { get; }
    }
}
