/*
 * Shared pointer handling for character panel items. Holding the pointer for more than 0.6
 * seconds, or double-clicking with the left button, opens info. A single left click selects the
 * unit after a 0.25 second wait, unless a double click arrives first. Subclasses supply ShowInfo
 * and SelectCurrentUnit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VeldeFen.Highwater.UI
{
    public abstract class CharacterPanelItemBase : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        /// <summary>
        /// Protected so derived classes can cancel a pending long press, as starting a drag does.
        /// </summary>
        protected bool pointerDown;
        private float pointerDownTime;
        private bool doubleClickOccured;
        public abstract void ShowInfo();
        protected abstract void SelectCurrentUnit();
        public void OnPointerDown(PointerEventData eventData)
        {
            pointerDown = true;
            pointerDownTime = Time.realtimeSinceStartup;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            pointerDown = false;
        }

        private void Update()
        {
            // Uses real time, so the long press still fires when the time scale is zero. The flag
            // is cleared first so info opens only once per press.
            if (pointerDown && Time.realtimeSinceStartup > pointerDownTime + 0.6f)
            {
                pointerDown = false;
                ShowInfo();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            StartCoroutine(TrackPointerClick(eventData));
        }

        private IEnumerator TrackPointerClick(PointerEventData eventData)
        {
            if(eventData.button != PointerEventData.InputButton.Left)
                yield break;

            switch (eventData.clickCount)
            {
                case 1:
                    yield return new WaitForSeconds(0.25f);
                    if (!doubleClickOccured)
                    {
                        SelectCurrentUnit();
                    }
                    break;
                case 2:
                    // The flag stays set for one second, so the delayed coroutine from the first
                    // click sees it and skips selection.
                    doubleClickOccured = true;
                    ShowInfo();
                    yield return new WaitForSeconds(1f);
                    doubleClickOccured = false;
                    break;
            }
            
        }
    }
}
