/*
 * Toggles a prop's open or closed state in the UI with animator triggers and optional hint
 * objects, for the IActivate given in Setup. Opening raises OnOpen. When the activator's
 * ApplyOnActivate is true, opening also blocks further toggling until the activator raises
 * OnPickedUp. Closing by toggle raises OnClose, while CloseOpened closes without raising it.
 */
using System;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Props;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class PropActivator : MonoBehaviour
    {
        public IActivate CurrentActivator { get; private set; }

        [SerializeField] private Animator animator;
        [SerializeField] private GameObject openHint;
        [SerializeField] private GameObject closeHint;

        /// <summary>
        /// Cleared on open when ApplyOnActivate is true and set again by OnPickedUp. While it is
        /// false, SwitchActivator does nothing.
        /// </summary>
        private bool enableSwitching = true;
        
        private static readonly int _OPEN = Animator.StringToHash("Open");
        private static readonly int _CLOSE = Animator.StringToHash("Close");


        public event Action<PropActivator> OnOpen;
        public event Action<PropActivator> OnClose;

        public bool IsOpen { get; private set; } = false;
        /// <summary>
        /// Set in Start only when an animator was assigned in the inspector, and both hint objects
        /// are then required.
        /// </summary>
        private bool hasHints = false;
        public RectTransform rectTransform;

        private void Awake()
        {
            TryGetComponent(out rectTransform);
        }

        private void Start()
        {
            if (animator == null)
            {
                TryGetComponent(out animator);
            } else
            {
                hasHints=true;
                openHint.gameObject.SetActive(true);
                closeHint.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves the OnPickedUp subscription from the previous activator to the new one. The
        /// argument must not be null, and SwitchActivator needs an activator before it can open.
        /// </summary>
        public void Setup(IActivate activator)
        {
            if (CurrentActivator != null)
                CurrentActivator.OnPickedUp -= OnPickedUp;
            CurrentActivator = activator;
            CurrentActivator.OnPickedUp += OnPickedUp;
        }

        private void OnPickedUp()
        {
            enableSwitching = true;
        }

        public void SwitchActivator()
        {
            if (!enableSwitching)
                return;
            IsOpen = !IsOpen;
            if (IsOpen)
            {
                
                // An activator with ApplyOnActivate set to true locks the prop open until it
                // reports that it was picked up.
                enableSwitching = !CurrentActivator.ApplyOnActivate;
                animator.SetTrigger(_OPEN);
                if(hasHints){
                    openHint.gameObject.SetActive(false);
                    closeHint.gameObject.SetActive(true);
                }
                OnOpen?.Invoke(this);
            }
            else
            {
                if (enableSwitching)
                {
                    OnClose?.Invoke(this);
                    Close();
                }
            }
        }

        /// <summary>
        /// Closes without raising OnClose and does nothing when the prop is already closed.
        /// </summary>
        public void CloseOpened()
        {
            if (IsOpen)
                Close();
        }

        /// <summary>
        /// Resets the hints and IsOpen but leaves enableSwitching as it is.
        /// </summary>
        private void Close()
        {
            animator.SetTrigger(_CLOSE);
            if(hasHints){
                openHint.gameObject.SetActive(true);
                closeHint.gameObject.SetActive(false);
            }
            IsOpen = false;
        }
    }
}
