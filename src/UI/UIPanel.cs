/*
 * Base class for UI panels. It registers itself with PanelManager on Awake and reports its
 * destruction, raises OnOpen and OnClose as the GameObject is enabled and disabled, and offers
 * virtual hooks for navigation input that subclasses override. Focus is modeled by toggling the
 * CanvasGroup's interactable flag.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VeldeFen.Highwater.UI
{
    public class UIPanel : MonoBehaviour
    {
        [SerializeField] private bool canBeCanceled = true;
        [SerializeField] protected GameObject firstToFocus;
        protected CanvasGroup canvasGroup;
        [SerializeField] private bool ignoreCanvasGroup;

        public event Action<UIPanel> OnOpen;
        public event Action<UIPanel> OnClose;
        
        protected virtual void Awake()
        {
            PanelManager.RegisterPanel(this);

            // With ignoreCanvasGroup set, canvasGroup stays null and ReFocus and FocusLost change
            // nothing.
            if (!ignoreCanvasGroup)
            {
                TryGetComponent<CanvasGroup>(out canvasGroup);
            }
        }

        protected virtual void OnDestroy()
        {
            PanelManager.OnPanelDestroyed(this);
        }

        public void SelectFirst()
        {
            if (gameObject.activeInHierarchy)
            {
                // Coroutines cannot start on an inactive object, hence the check.
                StartCoroutine(DelaySelectedObject(firstToFocus));
            }
        }

        IEnumerator DelaySelectedObject(GameObject selectedObject)
        {
            yield return null;
            // Clearing the selection first makes the later call set the target anew, even if it
            // was already selected.
            EventSystem.current.SetSelectedGameObject(null);
            yield return null;
            yield return null;
            EventSystem.current.SetSelectedGameObject(selectedObject);
        }

        public virtual void OnEnable()
        {
            OnOpen?.Invoke(this);
        }

        public virtual void OnDisable()
        {
            OnClose?.Invoke(this);
        }

        public void OnCancelPressed()
        {
            if (canBeCanceled)
            {
                ClosePanel();
            }
        }

        protected virtual void ClosePanel()
        {
            // Deactivating triggers OnDisable, which raises OnClose.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Empty defaults; subclasses override the ones they handle.
        /// </summary>
        public virtual void Move(Vector2 move) { }
        public virtual void SecondaryMovement(float direction) { }
        public virtual void ActionSelect() { }

        public virtual void ReFocus() 
        {
            if (canvasGroup != null)
            {
                canvasGroup.interactable = true;
            }
        }
        
        public virtual void FocusLost() 
        {
            if (canvasGroup != null)
            {
                canvasGroup.interactable = false;
            }
        }
    }
}
