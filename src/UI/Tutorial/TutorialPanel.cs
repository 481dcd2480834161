/*
 * Runs a step-by-step tutorial overlay. SetTutorial either shows a yes/no prompt or goes straight
 * to the first step. Each step's message box is placed beside a target object supplied by the
 * registered tutorialElements. Plain steps use next/previous/finish buttons, while mandatory steps
 * show only an action button whose press is reported through OnMandatoryAction. The owner can
 * close the panel with SuspendPanel and continue later with ResumePanel. GamePaused is raised true
 * while the panel shows and false on every close.
 */
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.UI.Settings;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Tutorial
{
    public class TutorialPanel : UIPanel
    {
        /// <summary>
        /// Sound event paths passed to SoundManager.Play2DEvent; the forward one also plays when
        /// the tutorial finishes.
        /// </summary>
        private const string TutorialNext = "event:/UI/Combat/Next";
        private const string TutorialPrevious = "event:/UI/Combat/Back";

        [SerializeField] private Image topLeftArrow;
        [SerializeField] private Image bottomLeftArrow;
        [SerializeField] private Image bottomLeftArrowSpecial;
        [SerializeField] private Image bottomRightArrow;
        [SerializeField] private Image topRightArrow;
        [SerializeField] private RectTransform tutorialBackground;
        [SerializeField] private TextMeshProUGUI titleLabel;
        [SerializeField] private TextMeshProUGUI messageLabel;
        [SerializeField] private Button next;
        [SerializeField] private Button previous;
        [SerializeField] private Button finish;
        [SerializeField] private Image selectedNext;
        [SerializeField] private Image selectedPrevious;
        [SerializeField] private Image selectedFinish;
        [SerializeField] private Button mandatoryAction;
        [SerializeField] private TextMeshProUGUI finishMessageLabel;
        [SerializeField] private RectTransform promptForTutorial;
        [SerializeField] private Button yesPromptButton;

        private TutorialData tutorialData;
        private int currentIndex = 0;
        private Camera mainCamera = null;
        public event Action<TutorialData.MandatoryTutorialElement> OnMandatoryAction;
        public event Action<TutorialData.TutorialDataElement> OnLongAction;
        public event Action<TutorialData.TutorialDataElement> OnItemPrepare;
        /// <summary>
        /// Screen-space point of the current target, set by SetupPosition and read by SetPosition
        /// to place the box.
        /// </summary>
        private Vector3 itemPosition { get; set; }
        public static event Action<bool> GamePaused;
        public bool InProgress { get; private set; }
        /// <summary>
        /// Callback from ResumePanel, run by FinishTutorial after the panel closes; SetTutorial
        /// clears it.
        /// </summary>
        private Action onFinish = null;
        /// <summary>
        /// SetupPosition uses the first element whose target for a step identifier exists, by
        /// Unity's object-to-bool check.
        /// </summary>
        public List<ITutorialElement> tutorialElements = new();
        private RectTransform mandatoryActionRect;
        private LongClickButton _longClickButton;
        /// <summary>
        /// Button enabled flags saved when a long click starts and restored when it ends.
        /// </summary>
        private bool _nextButtonEnabledState;
        private bool _previousButtonEnabledState;

        protected override void Awake()
        {
            base.Awake();
            // Cached once at wake and used for every world-to-screen conversion in SetupPosition.
            mainCamera = Camera.main;
            InputUser.onChange += OnInputUserChanged;

            _longClickButton = mandatoryAction.GetComponent<LongClickButton>();
            _longClickButton.OnLongClickStarted += OnActionLongClickStarted;
            _longClickButton.OnLongClickEnded += OnActionLongClickEnded;
        }

        /// <summary>
        /// Removes the same handlers added in Awake, so the static InputUser event stops calling
        /// into a destroyed panel.
        /// </summary>
        protected override void OnDestroy()
        {
            InputUser.onChange -= OnInputUserChanged;

            _longClickButton.OnLongClickStarted -= OnActionLongClickStarted;
            _longClickButton.OnLongClickEnded -= OnActionLongClickEnded;
        }

        /// <summary>
        /// Re-resolves the current step's texts, so a device switch swaps in the matching platform
        /// wording.
        /// </summary>
        private void OnInputUserChanged(InputUser arg1, InputUserChange arg2, InputDevice arg3)
        {
            SetTexts(tutorialData.GetTutorialID(currentIndex));
        }

        /// <summary>
        /// Does nothing unless the tutorial setting is on. The prompt branch hides every navigation
        /// control and the message box, leaving only the prompt with the yes button focused;
        /// otherwise the first step shows directly. Either way the game is paused and InProgress
        /// set.
        /// </summary>
        public void SetTutorial(TutorialData tutorialData)
        {
            if (!SettingsValues.GetShouldShowTutorial())
            {
                return;
            }
            this.tutorialData = tutorialData;
            firstToFocus = next.gameObject;

            currentIndex = 0;
            onFinish = null;
            finishMessageLabel.gameObject.SetActive(false);
            if (SettingsValues.GetShouldShowTutorialPrompt())
            {
                firstToFocus = yesPromptButton.gameObject;
                promptForTutorial.gameObject.SetActive(true);
                previous.gameObject.SetActive(false);
                next.gameObject.SetActive(false);
                finish.gameObject.SetActive(false);
                mandatoryAction.gameObject.SetActive(false);
                tutorialBackground.gameObject.SetActive(false);
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(true);
                promptForTutorial.gameObject.SetActive(false);
                // Cached here and in ProceedWithTutorial because ShowTutorial resizes it and needs
                // it set first.
                mandatoryActionRect = mandatoryAction.gameObject.GetComponent<RectTransform>();
                ShowTutorial();
            }
            GamePaused?.Invoke(true);
            InProgress = true;
        }

        /// <summary>
        /// Shows the step at currentIndex: resizes the action button, positions the box, sets texts
        /// and picks which buttons show. A null item returns before anything changes.
        /// </summary>
        private void ShowTutorial()
        {
            var tutorialItem = tutorialData.GetTutorialItem(currentIndex);
            if (tutorialItem == null)
            {
                return;
            }
            mandatoryActionRect.sizeDelta = tutorialItem.actionButtonSize;

            // Raised before SetupPosition looks up the target for this step.
            OnItemPrepare?.Invoke(tutorialItem);

            SetupPosition(tutorialItem);
            SetTexts(tutorialData.GetTutorialID(currentIndex));
            UpdateNavigation();
        }

        /// <summary>
        /// If no registered element yields a target, the box and arrows keep their previous
        /// placement.
        /// </summary>
        private void SetupPosition(TutorialData.TutorialDataElement item)
        {
            ITutorialElement tutorialElement = tutorialElements.FirstOrDefault(el => el.GetTutorialTarget(item.identifier));
            if (tutorialElement == null)
            {
                return;
            }
            GameObject tutorialPositionGameObject = tutorialElement.GetTutorialTarget(item.identifier);
            Transform tutorialTransform = tutorialPositionGameObject.transform;
            Transform actionTransform = mandatoryAction.gameObject.transform;

            // Tile targets are world objects; their screen point moves the action button and
            // becomes itemPosition.
            if (item.identifier == TutorialData.TutorialElementIdentifier.MoveTargetTile || item.identifier == TutorialData.TutorialElementIdentifier.AttackTargetTile)
            {
                actionTransform.position = mainCamera.WorldToScreenPoint(tutorialPositionGameObject.transform.position);
                itemPosition = actionTransform.position;
            }
            else
            {
                // Other targets: the action button takes the transform position as is.
                // itemPosition keeps it when the target has a RectTransform, treating it as
                // already in screen space, and otherwise converts it from world space.
                Vector3 position = tutorialTransform.position;
                actionTransform.position = position;
                itemPosition = tutorialTransform.TryGetComponent(out RectTransform rect) ? position : mainCamera.WorldToScreenPoint(position);
            }

            // Picks the quadrant holding the target. On a 1920x1080 screen a target at (400, 800)
            // is left (400 <= 960) and top (800 > 540), giving TopLeft. A point exactly at
            // mid-width counts as left; one exactly at mid-height counts as bottom.
            var isLeft = itemPosition.x <= Screen.width * 0.5f;
            var isTop = itemPosition.y > Screen.height * 0.5f;

            var position2 = isLeft
                ? (isTop ? TutorialPosition.TopLeft : TutorialPosition.BottomLeft)
                : (isTop ? TutorialPosition.TopRight : TutorialPosition.BottomRight);

            SetArrows(position2);
            // cornerOffset is authored for a 1920-wide screen and scaled by width; at 1280 wide,
            // (60, 30) becomes (40, 20).
            SetPosition(position2, Screen.width / 1920.0f * item.cornerOffset);
        }

        public void ShowNext()
        {
            Next();
        }

        /// <summary>
        /// Advances one step. On the last step it finishes at once if that item is mandatory, and
        /// otherwise switches to the finish-only view. With 3 steps, index 1 moves to 2, and a call
        /// at index 2 takes the last-item branch.
        /// </summary>
        private void Next()
        {
            if (currentIndex < tutorialData.TutorialCount() - 1)
            {
                currentIndex++;
                ShowTutorial();
            }
            else
            {
                var lastItem = tutorialData.GetTutorialItem(tutorialData.TutorialCount() - 1);
                if (lastItem != null && lastItem.elementType == TutorialData.TutorialElementType.Mandatory)
                {
                    FinishTutorial();
                }
                else
                {
                    SetupFinishButton();
                    SoundManager.Play2DEvent(TutorialNext);
                }
            }
        }

        /// <summary>
        /// Does nothing on the first step, so the back sound plays only when the index actually
        /// moves.
        /// </summary>
        public void ShowPrevious()
        {
            if (currentIndex > 0)
            {
                currentIndex--;

                ShowTutorial();

                SoundManager.Play2DEvent(TutorialPrevious);
            }
        }

        /// <summary>
        /// Only the arrow matching the position shows. SetupPosition picks only the four plain
        /// quadrants, so BottomLeftSpecial's arrow stays hidden on that path.
        /// </summary>
        private void SetArrows(TutorialPosition tutorialPosition)
        {
            topLeftArrow.gameObject.SetActive(tutorialPosition == TutorialPosition.TopLeft);
            bottomLeftArrow.gameObject.SetActive(tutorialPosition == TutorialPosition.BottomLeft);
            bottomLeftArrowSpecial.gameObject.SetActive(tutorialPosition == TutorialPosition.BottomLeftSpecial);
            bottomRightArrow.gameObject.SetActive(tutorialPosition == TutorialPosition.BottomRight);
            topRightArrow.gameObject.SetActive(tutorialPosition == TutorialPosition.TopRight);
        }

        /// <summary>
        /// The pivot is set to the box corner placed at the target, so the box extends toward the
        /// screen centre. The offset then shifts that corner by (+x, -y) for TopLeft, (+x, +y) for
        /// both bottom-left cases and (-x, -y) for both right cases. For example, a target at (400,
        /// 800) with offset (40, 20) in TopLeft puts the corner at (440, 780).
        /// </summary>
        private void SetPosition(TutorialPosition tutorialPosition, Vector2 cornerOffset)
        {
            Vector2 vpos = new Vector2(itemPosition.x, itemPosition.y);
            switch (tutorialPosition)
            {
                case TutorialPosition.TopLeft:
                    tutorialBackground.pivot = Vector2.up;
                    vpos.x += cornerOffset.x;
                    vpos.y -= cornerOffset.y;
                    break;
                case TutorialPosition.BottomLeft:
                case TutorialPosition.BottomLeftSpecial:
                    tutorialBackground.pivot = Vector2.zero;
                    vpos += cornerOffset;
                    break;
                case TutorialPosition.BottomRight:
                    tutorialBackground.pivot = Vector2.right;
                    vpos -= cornerOffset;
                    break;
                case TutorialPosition.TopRight:
                    tutorialBackground.pivot = Vector2.one;
                    vpos -= cornerOffset;
                    break;
            }
            tutorialBackground.position = vpos;
            tutorialBackground.gameObject.SetActive(true);
        }

        /// <summary>
        /// Title and message are looked up by prefix plus ID. A platform variant of the message is
        /// then tried: _PS for a DualShock gamepad, _XBOX for any other gamepad, _PC otherwise. The
        /// variant replaces the generic message only when GetString returns something other than
        /// the key itself; a key returned unchanged is treated as missing.
        /// </summary>
        public void SetTexts(string tutorailID)
        {
            titleLabel.text = LocalizationManager.Instance.GetString(TUTORIAL_TITLE_PREFIX + tutorailID);
            
            string messageID = TUTORIAL_MESSAGE_PREFIX + tutorailID;
            string message = LocalizationManager.Instance.GetString(messageID);
            
            string platformSuffix = "";
            if (InputManager.IsControllerInUse)
            {
                platformSuffix = Gamepad.current is UnityEngine.InputSystem.DualShock.DualShockGamepad ? "_PS" : "_XBOX";
            }
            else
            {
                platformSuffix = "_PC";
            }
            
            if (!string.IsNullOrEmpty(platformSuffix))
            {
                string platformSpecificID = messageID + platformSuffix;
                string platformSpecificMessage = LocalizationManager.Instance.GetString(platformSpecificID);
                if (!platformSpecificMessage.Equals(platformSpecificID))
                {
                    message = platformSpecificMessage;
                }
            }
            
            messageLabel.text = message;
        }

        /// <summary>
        /// Clears InProgress and closes the panel, which unpauses, before onFinish runs, so the
        /// callback sees the panel already closed.
        /// </summary>
        public void FinishTutorial()
        {
            InProgress = false;
            ClosePanel();
            SoundManager.Play2DEvent(TutorialNext);
            onFinish?.Invoke();
        }

        /// <summary>
        /// Reopens and re-pauses, then calls Next, so the step after the current one shows, or the
        /// finish path runs if the current step was last. The callback replaces any earlier one.
        /// </summary>
        public void ResumePanel(Action onFinishTutorial = null)
        {
            onFinish = onFinishTutorial;
            GamePaused?.Invoke(true);
            gameObject.SetActive(true);
            Next();
        }

        /// <summary>
        /// Closes and unpauses without touching currentIndex or InProgress, so ResumePanel
        /// continues from the same step.
        /// </summary>
        public void SuspendPanel()
        {
            ClosePanel();
        }

        /// <summary>
        /// Every close path in this class goes through here, raising GamePaused(false) after the
        /// base close.
        /// </summary>
        protected override void ClosePanel()
        {
            base.ClosePanel();
            GamePaused?.Invoke(false);
        }

        private const string TUTORIAL_TITLE_PREFIX = "tutorial_title_";

        private const string TUTORIAL_MESSAGE_PREFIX = "tutorial_message_";

        #region Navigation

        /// <summary>
        /// Mandatory steps hide navigation in favour of the action button. Otherwise next shows
        /// before the last step, previous after the first, finish on the last, and the action
        /// button only for optional steps.
        /// </summary>
        private void UpdateNavigation()
        {
            var tutorialItem = tutorialData.GetTutorialItem(currentIndex);
            if (tutorialItem != null && tutorialItem.elementType == TutorialData.TutorialElementType.Mandatory)
            {
                SetupMandatoryTutorial(tutorialItem.mandatoryInfo);
            }
            else
            {
                next.gameObject.SetActive(currentIndex < tutorialData.TutorialCount() - 1);
                previous.gameObject.SetActive(currentIndex > 0);
                finish.gameObject.SetActive(currentIndex >= tutorialData.TutorialCount() - 1);
                mandatoryAction.gameObject.SetActive(tutorialItem.elementType == TutorialData.TutorialElementType.Optional);

                // Focus goes to next on the first step. The finish check runs second, so on a
                // one-step tutorial finish ends up focused.
                if (!previous.gameObject.activeSelf)
                {
                    selectedPrevious.gameObject.SetActive(false);
                    firstToFocus = next.gameObject;
                    SelectFirst();
                }
                if (finish.gameObject.activeSelf)
                {
                    selectedNext.gameObject.SetActive(false);
                    firstToFocus = finish.gameObject;
                    SelectFirst();
                }
                else
                {
                    selectedFinish.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Leaves the action button as the only visible control and gives it focus.
        /// </summary>
        private void SetupMandatoryTutorial(TutorialData.MandatoryTutorialElement mandatoryTutorialElement)
        {
            mandatoryAction.gameObject.SetActive(true);
            next.gameObject.SetActive(false);
            previous.gameObject.SetActive(false);
            finish.gameObject.SetActive(false);
            selectedPrevious.gameObject.SetActive(false);
            selectedNext.gameObject.SetActive(false);

            firstToFocus = mandatoryAction.gameObject;
            SelectFirst();
        }
        
        /// <summary>
        /// Hides the message box and every other control, leaving only the focused finish button.
        /// </summary>
        private void SetupFinishButton()
        {
            tutorialBackground.gameObject.SetActive(false);
            next.gameObject.SetActive(false);
            previous.gameObject.SetActive(false);
            finish.gameObject.SetActive(true);
            selectedPrevious.gameObject.SetActive(false);
            selectedNext.gameObject.SetActive(false);
            mandatoryAction.gameObject.SetActive(false);

            firstToFocus = finish.gameObject;
            SelectFirst();
        }

        #endregion

        #region Mandatory action

        /// <summary>
        /// Ignores presses unless the current step is mandatory; currentIndex is not changed here.
        /// </summary>
        public void OnActionButton()
        {
            var tutorialItem = tutorialData.GetTutorialItem(currentIndex);
            if (tutorialItem == null || tutorialItem.elementType != TutorialData.TutorialElementType.Mandatory)
            {
                return;
            }
            OnMandatoryAction?.Invoke(tutorialItem.mandatoryInfo);
        }

        /// <summary>
        /// Raised for any step type, unlike OnActionButton.
        /// </summary>
        public void OnActionLongClick()
        {
            var tutorialItem = tutorialData.GetTutorialItem(currentIndex);
            if (tutorialItem != null)
            {
                OnLongAction?.Invoke(tutorialItem);
            }
        }

        #endregion

        #region Prompt

        /// <summary>
        /// The prompt flag is cleared whichever answer is given, so the prompt is not shown again.
        /// Yes turns the tutorial on and shows step 0, which SetTutorial already reset. No turns it
        /// off and closes, which unpauses the game.
        /// </summary>
        public void ProceedWithTutorial(bool proceed)
        {
            promptForTutorial.gameObject.SetActive(false);
            SettingsValues.SetShouldShowTutorialPrompt(false);
            if (proceed)
            {
                SettingsValues.SetShouldShowTutorial(true);
                firstToFocus = next.gameObject;
                tutorialBackground.gameObject.SetActive(true);
                mandatoryActionRect = mandatoryAction.gameObject.GetComponent<RectTransform>();
                ShowTutorial();
            }
            else
            {
                SettingsValues.SetShouldShowTutorial(false);
                InProgress = false;
                ClosePanel();
            }
        }

        #endregion
        
        private void OnActionLongClickStarted()
        {
            DisableNavigationButtons();
        }

        private void OnActionLongClickEnded()
        {
            RestoreNavigationButtons();
        }

        /// <summary>
        /// Saves the Button components' enabled flags before disabling them, so
        /// RestoreNavigationButtons returns them to their prior state rather than simply enabling
        /// them.
        /// </summary>
        private void DisableNavigationButtons()
        {
            _previousButtonEnabledState = previous.enabled;
            _nextButtonEnabledState = next.enabled;
            
            previous.enabled = false;
            next.enabled = false;
        }
        
        private void RestoreNavigationButtons()
        {
            previous.enabled = _previousButtonEnabledState;
            next.enabled = _nextButtonEnabledState;
        }
    }
}
