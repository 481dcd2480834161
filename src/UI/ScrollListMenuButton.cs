/*
 * Relays EventSystem select, deselect, submit, pointer-enter, click and move callbacks to
 * UnityEvents that can be wired in the inspector. Move is also raised as the C# OnMove event.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace VeldeFen.Highwater.UI
{
    public class ScrollListMenuButton : MonoBehaviour, 
        ISelectHandler, 
        IDeselectHandler, 
        ISubmitHandler, 
        IPointerEnterHandler,
        IPointerClickHandler,
        IMoveHandler
    {
        public UnityEvent onSelected;
        public UnityEvent onDeselected;
        public UnityEvent onPointerEnter;
        public UnityEvent onPointerClick;
        
        public UnityEvent onSubmit;
		
        public UnityEvent<AxisEventData> onMoveEvent;

        public event Action<AxisEventData> OnMove;

        /// <summary>
        /// Implemented explicitly because the public name OnMove belongs to the event.
        /// </summary>
        void IMoveHandler.OnMove(AxisEventData e)
        {
            OnMove?.Invoke(e);
            onMoveEvent?.Invoke(e);
        }

        public void OnSelect(BaseEventData eventData)
        {
            onSelected?.Invoke();
        }
        
        public void OnDeselect(BaseEventData eventData)
        {
            onDeselected?.Invoke();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            onSubmit?.Invoke();
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            onPointerEnter?.Invoke();
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            onPointerClick?.Invoke();
        }

        private void OnDisable()
        {
            // Disabling the object also raises onDeselected, passing a null event that the handler
            // never reads.
            OnDeselect(null);
        }
    }
}
