/*
 * Victory or defeat screen. SetScreenState fills in the text, colours and buttons for the outcome
 * and raises OnScreenPresenting(true). Enabling the object then plays the matching animation and
 * sound and detaches it to the scene root. OnNext either opens the scene selector for battle-only
 * wins or raises OnGameResult. DelayClose later reattaches the screen, hides it and raises
 * OnScreenPresenting(false).
 */
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.UI.InventoryUI;
using VeldeFen.Library.Localization;
using System;
using System.Collections;
using VeldeFen.Highwater.UI.Tutorial;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace VeldeFen.Highwater.UI
{
    public class GameresultScreen : UIPanel
    {
        public static event Action<bool> OnGameResult;
        public static event Action<bool> OnScreenPresenting;
        
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private TextMeshProUGUI title;
        [SerializeField]
        private TextMeshProUGUI message;
        [SerializeField]
        private Image background;
        [SerializeField]
        private Sprite victory;
        [SerializeField]
        private Sprite defeat;
        [SerializeField]
        private Button button;
        [SerializeField]
        private Button fullScreenButton;
        [SerializeField]
        private Button inventoryButton;

        [Space]
        [SerializeField]
        private Color winColor;
        [SerializeField]
        private Color loseColor;

        [SerializeField]
        public EventReference winSound;
        [SerializeField]
        public EventReference defeatSound;
        
        public static readonly int IS_WIN = Animator.StringToHash("isWin");
        
        /// <summary>
        /// Set by SetScreenState and read in OnEnable, so SetScreenState must be called before
        /// activation, or the previous outcome's animation and sound play.
        /// </summary>
        private bool isWin;

        private Transform originalParent;
        
        public override void OnEnable()
        {
            base.OnEnable();
            
            // The parent is saved before detaching to the scene root, so DelayClose can put the
            // screen back where it was.
            originalParent = transform.parent;
            transform.SetParent(null);
            animator.SetBool(IS_WIN, isWin);
            SoundManager.Play2DEvent(isWin ? winSound : defeatSound);
        }

        public override void OnDisable()
        {
            base.OnDisable();

            // Rebind resets the animator, so the next showing starts from its initial state.
            animator.Rebind();
        }

        public void SetScreenState(bool isWin)
        {
            // Points the inherited firstToFocus at the continue button. The button and the
            // full-screen button are shown again here after OnNext hid them.
            firstToFocus = button.gameObject;
            button.gameObject.SetActive(true);
            fullScreenButton.gameObject.SetActive(true);
            this.isWin = isWin;

            if (isWin)
            {
                title.text = LocalizationManager.Instance.GetString("victory_label");
                message.text = LocalizationManager.Instance.GetString("well_done_label");
                background.sprite = victory;
                title.color = winColor;
                // The inventory button appears only on defeat, and ShowInventoryDefeatScreen
                // relies on this.
                inventoryButton.gameObject.SetActive(false);
            }
            else
            {
                title.text = LocalizationManager.Instance.GetString("defeat_label");
                message.text = LocalizationManager.Instance.GetString("check_invenotry_label");
                background.sprite = defeat;
                title.color = loseColor;
                inventoryButton.gameObject.SetActive(true);
            }
            
            OnScreenPresenting?.Invoke(true);
        }
        
        public void ShowInventory()
        {
            // The search includes inactive objects because the inventory UI may be hidden. Nothing
            // happens if none exists.
            InventoryUI.InventoryUI inventoryUI = FindObjectOfType<InventoryUI.InventoryUI>(true);
            if (inventoryUI != null)
            {
                inventoryUI.Show(true);
            }
        }

        public void OnNext()
        {
            // Both buttons are hidden at once so the result cannot be confirmed twice during the
            // close delay.
            button.gameObject.SetActive(false);
            fullScreenButton.gameObject.SetActive(false);

            // In battle-only mode a win goes straight to the scene selector, and OnGameResult is
            // not raised.
            if (SceneLoaderController.BATTLE_ONLY && isWin)
            {
                FindObjectOfType<SceneLoaderController>().ForceOpenSceneSelector();
                StartCoroutine(DelayClose());
                return;
            }

            OnGameResult?.Invoke(isWin);

            // A listener of OnGameResult may have deactivated this object, and a coroutine cannot
            // start on an inactive object, so closing is skipped in that case.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(DelayClose());
            }
        }

        private IEnumerator DelayClose()
        {
            // The wait uses real time, so the half-second delay passes even when the time scale is
            // zero.
            yield return new WaitForSecondsRealtime(0.5f);
            transform.SetParent(originalParent);
            gameObject.SetActive(false);
            OnScreenPresenting?.Invoke(false);
        }
        
        public void ShowInventoryDefeatScreen()
        {
            if (inventoryButton.gameObject.activeInHierarchy)
            {
                ShowInventory();
            }
        }
    }
}
