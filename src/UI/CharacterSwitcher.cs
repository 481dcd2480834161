/*
 * Shows the current battle unit's icon, name and health bar, with the previous and next units'
 * icons beside it, and switches units by swipe or through Next and Previous. A switch runs two
 * coroutines side by side: one slides the icon strip 260 units and the other dips the action bar.
 * When the slide ends, the OnNextUnit or OnPreviousUnit handler is invoked, and SetUnit puts the
 * strip back at the centre. Clicks come from the base class: a single click raises OnCurrentUnit,
 * and info opens the shared character info panel for this unit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.UI.Tutorial;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using IBeginDragHandler = UnityEngine.EventSystems.IBeginDragHandler;

namespace VeldeFen.Highwater.UI
{
    public class CharacterSwitcher : CharacterPanelItemBase, ITutorialElement, IDragHandler, IBeginDragHandler, IEndDragHandler
    {

        /// <summary>
        /// Lists the tutorial identifiers for this element. GetTutorialTarget also answers
        /// CharacterSwapHelp, which is not in this list.
        /// </summary>
        private readonly List<TutorialData.TutorialElementIdentifier> _tutorialIdentifiers = new()
        {
            TutorialData.TutorialElementIdentifier.CharacterButton,
            TutorialData.TutorialElementIdentifier.CharacterInfoLong
        };

        [SerializeField] private bool enableDrag = true;
        [SerializeField] private CharacterIconsData characterIconsData;
        [SerializeField] private CharacterInfo characterInfo;

        [Header("Hero")] [SerializeField] private TextMeshProUGUI heroName;
        [SerializeField] private Image heroIcon;
        [SerializeField] private Image prevHeroIcon;
        [SerializeField] private Image nextHeroIcon;
        [SerializeField] private RectTransform iconsParent;
        [SerializeField] private AnimationCurve animationCurve;
        [SerializeField] private float animationTime;
        [SerializeField] private Healthbar healthbar;
        [SerializeField] private GameObject arrowIndicators;
        /// <summary>
        /// Slid down 400 units and back up on each switch.
        /// </summary>
        [SerializeField] private RectTransform actionBar;

        private float dragStartPos;
        private string playableCharacter;
        private Coroutine animationCoroutine;
        private Coroutine animationCoroutineActionBar;
        private bool isSwipingEnabled;
        private bool isAnimating;
        /// <summary>
        /// Set through SetCombatUISound. AnimateActionBar calls it, so it must be set before Next
        /// or Previous runs.
        /// </summary>
        private CombatUISounds combatUISounds;

        /// <summary>
        /// These events use Func&lt;bool&gt;, and the code here discards their return values.
        /// </summary>
        public event Func<bool> OnNextUnit;
        public event Func<bool> OnPreviousUnit;
        public event Func<bool> OnCurrentUnit;

        public void SetCombatUISound(CombatUISounds combatUISounds)
        {
            this.combatUISounds = combatUISounds;
        }

        private void Awake()
        {
            // Re-reads the hero name whenever the language changes. OnDestroy removes the handler
            // so the localization singleton no longer refers to a destroyed component.
            LocalizationManager.Instance.OnLanguageChange += SetHeroName;
        }

        private void OnDestroy()
        {
            LocalizationManager.Instance.OnLanguageChange -= SetHeroName;
        }

        private BattleSystem.Units.Unit unit;

        /// <summary>
        /// Shows the unit and its neighbours. A null neighbour clears that side's sprite, and Next
        /// and Previous treat a missing sprite as nothing to switch to. At the end it snaps the
        /// icon strip back to the centre and stops any running slide.
        /// </summary>
        public void SetUnit(BattleSystem.Units.Unit unit, BattleSystem.Units.Unit previousUnit,
            BattleSystem.Units.Unit nextUnit)
        {
            this.unit = unit;
            playableCharacter = unit.CharacterId;

            heroIcon.sprite = characterIconsData.GetCharacterIcon(playableCharacter);

            if (previousUnit == null)
                prevHeroIcon.sprite = null;
            else
                prevHeroIcon.sprite = characterIconsData.GetCharacterIcon(previousUnit.CharacterId);

            if (nextUnit == null)
                nextHeroIcon.sprite = null;
            else
                nextHeroIcon.sprite = characterIconsData.GetCharacterIcon(nextUnit.CharacterId);

            SetHeroName();

            healthbar.ClearIndicator();
            healthbar.Setup(unit);
            healthbar.UpdateHP();
            ResetIconPosition();
        }

        private void SetHeroName()
        {
            // Uses the full character ID directly, while CharacterBio keys its name lookup by the
            // short ID.
            heroName.text = LocalizationManager.Instance.GetString($"character_name_{playableCharacter}");
        }

        private void LateUpdate()
        {
            // LateUpdate runs after all Update calls, so HP changed earlier in the frame shows in
            // the same frame.
            healthbar.UpdateHP();
        }

        private void ResetIconPosition()
        {
            iconsParent.anchoredPosition = Vector2.zero;
            isAnimating = false;
            if (animationCoroutine != null) StopCoroutine(animationCoroutine);
        }

        public void SetCanSelectOtherCharacter(bool canSelectOtherCharacter)
        {
            isSwipingEnabled = canSelectOtherCharacter;
            arrowIndicators.gameObject.SetActive(canSelectOtherCharacter);
        }

        public void Next()
        {
            // Blocked while animating, when that side has no neighbour sprite, or when swiping is
            // off. Both running slides are stopped before new ones start, so these coroutine
            // fields never drive the same transform twice.
            if (isAnimating || nextHeroIcon.sprite == null || !isSwipingEnabled) return;

            if (animationCoroutine != null) StopCoroutine(animationCoroutine);
            if (animationCoroutineActionBar != null) StopCoroutine(animationCoroutineActionBar);
            animationCoroutineActionBar = StartCoroutine(AnimateActionBar());
            // A direction of -1 moves the strip 260 units to the left.
            animationCoroutine = StartCoroutine(AnimateIconPositions(-1f, OnNextUnit));
        }

        public void Previous()
        {
            if (isAnimating || prevHeroIcon.sprite == null || !isSwipingEnabled) return;

            if (animationCoroutine != null) StopCoroutine(animationCoroutine);
            if (animationCoroutineActionBar != null) StopCoroutine(animationCoroutineActionBar);
            animationCoroutineActionBar = StartCoroutine(AnimateActionBar());
            animationCoroutine = StartCoroutine(AnimateIconPositions(1f, OnPreviousUnit));
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!enableDrag) return;

            // Records where the drag starts and cancels the pending long press, so a drag does not
            // open info.
            dragStartPos = eventData.position.x;
            pointerDown = false;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!enableDrag) return;
            // Ignored while the info panel is open. A drag that ends left of its start goes to
            // Next. Any other drag, including one with zero distance, goes to Previous.
            if (characterInfo.gameObject.activeInHierarchy) return;

            if (eventData.position.x < dragStartPos)
                Next();
            else
                Previous();
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Runs in two phases, each animationTime long. The bar drops from 0 to -400 in y with the
        /// MainDown sound, then rises back with MainUp. The loop stops before the curve reaches 1,
        /// so the final assignment snaps the bar exactly to zero.
        /// </summary>
        private IEnumerator AnimateActionBar()
        {
            combatUISounds.MainDown();
            float t = 0;
            Vector2 newPos = -400f * Vector2.up;
            Vector2 oldPos = Vector2.zero;

            while (t < animationTime)
            {
                actionBar.anchoredPosition = Vector2.Lerp(oldPos, newPos, animationCurve.Evaluate(t / animationTime));
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            combatUISounds.MainUp();
            t = 0;
            newPos = Vector2.zero;
            oldPos = -400f * Vector2.up;

            while (t < animationTime)
            {
                actionBar.anchoredPosition = Vector2.Lerp(oldPos, newPos, animationCurve.Evaluate(t / animationTime));
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            actionBar.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Samples the curve at t divided by animationTime. For example, with animationTime 0.5,
        /// the frame at t 0.25 uses 0.5. After the loop the exact end position is set, then
        /// onFinish runs.
        /// </summary>
        private IEnumerator AnimateIconPositions(float direction, Func<bool> onFinish)
        {
            float t = 0;
            Vector2 newPos = direction * 260f * Vector2.right;
            Vector2 oldPos = Vector2.zero;

            while (t < animationTime)
            {
                iconsParent.anchoredPosition = Vector2.Lerp(oldPos, newPos, animationCurve.Evaluate(t / animationTime));
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            iconsParent.anchoredPosition = newPos;

            isAnimating = false;

            onFinish?.Invoke();
        }

        public override void ShowInfo()
        {
            // Passes the unit's attack actions, permanent traits and temporary traits.
            // CharacterInfo merges the two trait lists.
            characterInfo.ShowForCharacter(playableCharacter, unit.AttackActions, unit.TraitsType,
                unit.TemporaryTraits);
        }

        protected override void SelectCurrentUnit()
        {
            OnCurrentUnit?.Invoke();
        }

        public GameObject GetTutorialTarget(TutorialData.TutorialElementIdentifier identifier)
        {
            // All three listed identifiers return this object, and any other identifier returns
            // null.
            return identifier switch
            {
                TutorialData.TutorialElementIdentifier.CharacterButton => gameObject,
                TutorialData.TutorialElementIdentifier.CharacterInfoLong => gameObject,
                TutorialData.TutorialElementIdentifier.CharacterSwapHelp => gameObject,
                _ => null,
            };
        }
    }
}
