/*
 * Fires onLongClick once the pointer has been held on this object for holdTime seconds. It counts
 * unscaled time, so a zero time scale does not stop it. OnLongClickStarted and OnLongClickEnded
 * bracket each press.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VeldeFen.Highwater.UI
{
    public class LongClickButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public event Action OnLongClickStarted;
        public event Action OnLongClickEnded;

        private bool _pointerDown;
        private float _downTimer;
        [SerializeField] private float holdTime;
        [SerializeField] private UnityEngine.Events.UnityEvent onLongClick;


        private void Update()
        {
            if (!_pointerDown) return;

            _downTimer += Time.unscaledDeltaTime;
            if (_downTimer >= holdTime)
            {
                onLongClick?.Invoke();
                // After firing, Reset stops the counting, so a single hold fires only once.
                // Releasing afterwards calls Reset again and raises OnLongClickEnded a second
                // time.
                Reset();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _pointerDown = true;
            OnLongClickStarted?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Releasing before holdTime cancels the press without firing.
            Reset();
        }

        private void Reset()
        {
            _pointerDown = false;
            _downTimer = 0;
            OnLongClickEnded?.Invoke();
        }
    }
}
