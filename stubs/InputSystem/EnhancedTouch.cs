// Stand-in for UnityEngine.InputSystem.EnhancedTouch (Input System): touch support and the active touches (none here).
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
        public Vector2 screenPosition { get; }
        public Vector2 delta { get; }
        public TouchPhase phase { get; }
        public bool isTap { get; }

        /// <summary>
        /// Always empty once enabled here; the Input System lists the touches currently in contact
        /// with the screen.
        /// </summary>
        public static ReadOnlyArray<Touch> activeTouches => EnhancedTouchSupport.enabled
            ? new ReadOnlyArray<Touch>(Array.Empty<Touch>())
            : throw new InvalidOperationException("Enhanced touch support has not been enabled");
    }
}
