/*
 * Relays a skip input action as static events: Skip raises SkipStarted, SkipCanceled or OnSkip by
 * callback phase, and SimpleSkip raises OnSimpleSkip for quick presses only. Because the events
 * are static, subscribers hear any instance without holding a reference to it.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;

namespace VeldeFen.Highwater.Inputs
{
    public class CinematicInput : MonoBehaviour
    {
        [UsedImplicitly]
        public void Skip(InputAction.CallbackContext context)
        {
            if (context.phase == InputActionPhase.Started)
            {
                SkipStarted?.Invoke();
                
            }
            if (context.phase == InputActionPhase.Canceled)
            {
                SkipCanceled?.Invoke();
            }
            
            if (context.performed)
            {
                OnSkip?.Invoke();
            }
        }

        [UsedImplicitly]
        public void SimpleSkip(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                // Quick presses only: started at 10.0 and performed at 10.15 fires, but performed
                // at 10.3 does not.
                if (Time.realtimeSinceStartup - 0.2f < context.startTime)
                {
                    OnSimpleSkip?.Invoke();
                }
            }
        }

        public static event Action SkipStarted;
        public static event Action SkipCanceled;
        public static event Action OnSkip;
        public static event Action OnSimpleSkip;
    }
}
