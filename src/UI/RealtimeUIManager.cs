/*
 * Controls the realtime HUD: it shows itself only in the Realtime game state, offers dock,
 * interact and unstuck buttons, steps through tutorials and shows a one-time unstuck hint. Awake
 * subscribes to LevelManager state changes and BoatEngine stuck events, and OnDestroy removes both
 * subscriptions. Showing the dock button hides the other two buttons. The interact button depends
 * on the object last reported through OnNearBy. ShowTutorial can set a flag that keeps the HUD on
 * through the next state change only.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI.HUD;
using VeldeFen.Highwater.UI.Tutorial;
using VeldeFen.Library.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class RealtimeUIManager : MonoBehaviour
    {
        [Header("Docking")]
        [SerializeField] private Button dock;
        [SerializeField] private Image dockIcon;
        [SerializeField] private Image undockIcon;
        
        [Space]
        [SerializeField] private Button unstuckButton;
        [Header("Interactable")]
        [SerializeField] private InteractionButton interacting;
        [SerializeField] private Image defaultInteractingIcon;
        [SerializeField] private Image cameraInteractingIcon;
        [Header("Loading")]
        [SerializeField] private RectTransform loading;
        [Header("Hint")]
        [SerializeField] private HintManager hintManager;
        /// <summary>
        /// Used in order by ShowTutorial, one entry per call.
        /// </summary>
        [SerializeField] private List<TutorialData> tutorialDataList = new();

        [Header("Compass")]
        [SerializeField] private CompassUI compassUI;

        [Header("Tutorial")]
        [SerializeField] private TutorialPanel tutorialPanel;
        
        [Header("Buttons")]
        [SerializeField] private RectTransform hudButtons;

        private readonly List<ITutorialElement> _tutorialElements = new();
        private int _tutorialIndex;

        /// <summary>
        /// Static, so the unstuck hint is shown only once across all instances and scene reloads
        /// while the game runs.
        /// </summary>
        private static bool HasStuckInfoShown;

        /// <summary>
        /// One-shot flag that the next GameGameStateChanged reads and then clears.
        /// </summary>
        private bool keepRealtimeUIOn = false;

        private IInteractable nearByObject;

        private void Awake()
        {
            LevelManager.OnGameStateChange += GameGameStateChanged;
            BoatEngine.OnBoatStuck += BoatStuck;
            
            SetupTutorialElements();

            // Read only here; nothing in this component changes the HUD buttons' visibility later.
            hudButtons.gameObject.SetActive(SaveSystemValues.IsBoatDrivingStory);
        }

        private void OnDestroy()
        {
            LevelManager.OnGameStateChange -= GameGameStateChanged;
            BoatEngine.OnBoatStuck -= BoatStuck;
        }

        public bool IsInteractVisible()
        {
            return interacting.gameObject.activeInHierarchy || dock.gameObject.activeInHierarchy;
        }

        private void SetupTutorialElements()
        {
            _tutorialElements.Clear();
            
            _tutorialElements.Add(compassUI);
        }

        public void ShowTutorial(bool keepRealtimeUIOn)
        {
            this.keepRealtimeUIOn = keepRealtimeUIOn;
            
            if (tutorialDataList != null && _tutorialIndex < tutorialDataList.Count)
            {
                var tutorialData = tutorialDataList[_tutorialIndex];
                if (tutorialData != null)
                {
                    // The compass is the only tutorial element the panel receives, as set up in
                    // SetupTutorialElements.
                    tutorialPanel.tutorialElements = _tutorialElements;
                    tutorialPanel.SetTutorial(tutorialData);
                }
            }

            // Increments even when nothing was shown, so each call advances one step; calls past
            // the end of the list only advance the index.
            _tutorialIndex++;
        }

        private void BoatStuck(bool show)
        {
            ShowUnstuckButton(show);
            
            // Trace: the first stuck event (show true) shows the hint for 10 seconds and sets the
            // flag. After that every call, stuck or not, hides the hint, so it never appears
            // again.
            if (!HasStuckInfoShown & show)
            {
                if (hintManager != null)
                {
                    hintManager.hint.Show(LocalizationManager.Instance.GetString("unstuck_label"), 10f);
                }
                HasStuckInfoShown = true;
            }
            else if(HasStuckInfoShown && hintManager != null)
            {
                hintManager.hint.Hide();
            }
        }

        private void GameGameStateChanged(GameState newState)
        {
            // Stays active outside Realtime only if ShowTutorial asked for it since the last state
            // change.
            gameObject.SetActive(newState is GameState.Realtime || keepRealtimeUIOn);
            
            keepRealtimeUIOn = false;
        }

        public void ShowDockButton(bool show, bool isDocking = true)
        {
            dock.gameObject.SetActive(show);
            // isDocking true shows the dock icon; false shows the undock icon.
            if (isDocking)
            {
                dockIcon.gameObject.SetActive(true);
                undockIcon.gameObject.SetActive(false);
            }
            else
            {
                dockIcon.gameObject.SetActive(false);
                undockIcon.gameObject.SetActive(true);
            }

            // hide other variants
            ShowInteractingButton(false);
            ShowUnstuckButton(false);
        }

        private void ShowUnstuckButton(bool show)
        {
            unstuckButton.gameObject.SetActive(show);
        }
        
        public void ShowInteractingButton(bool show, bool isCamera = false)
        {
            // The icons swap even when the button is being hidden.
            defaultInteractingIcon.gameObject.SetActive(!isCamera);
            cameraInteractingIcon.gameObject.SetActive(isCamera);

            if (show)
                interacting.SetInteractionObject(nearByObject);
            // Stays hidden when nothing is near, even if show is true.
            interacting.gameObject.SetActive(show && nearByObject != null);
        }
        
        public void OnNearBy(IInteractable obj, bool isNear)
        {
            // Leaving clears the slot only if obj is the stored object, so entering B and then
            // leaving A keeps B as the nearby object.
            nearByObject = isNear ? obj : nearByObject == obj ? null : nearByObject;
        }

        public void ShowLoadingScreen()
        {
            loading.gameObject.SetActive(true);
        }
    }
}
