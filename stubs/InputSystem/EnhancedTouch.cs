// Stand-in for UnityEngine.InputSystem.EnhancedTouch (Input System): the active touches a caller sets.
using System;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        private static int users;

        public static bool enabled => users > 0;

        public static void Enable() => users++;
        public static void Disable() => users = Math.Max(0, users - 1);
    }

    public readonly struct Touch
    {
        private static Touch[] active = Array.Empty<Touch>();

        public Touch(Vector2 screenPosition, TouchPhase phase, Vector2 delta = default, bool isTap = false)
        {
            this.screenPosition = screenPosition;
            this.phase = phase;
            this.delta = delta;
            this.isTap = isTap;
        }

        public Vector2 screenPosition { get; }
        public Vector2 delta { get; }
        public TouchPhase phase { get; }
        public bool isTap { get; }

        public static ReadOnlyArray<Touch> activeTouches => EnhancedTouchSupport.enabled
            ? new ReadOnlyArray<Touch>(active)
            : throw new InvalidOperationException("Enhanced touch support has not been enabled");

        /// <summary>Host entry: the touches the screen reports from now on.</summary>
        public static void SetActiveTouches(params Touch[] touches) => active = touches;
    }
}
