/*
 * Keeps a dialogue bubble panel on screen next to a character and orients its pointer.
 * PreparePositioner stores the bubble settings, clears the offset and marks the bubble dirty.
 * Every LateUpdate then projects the character's bubble root, shifted along the camera's right and
 * up axes by the offset, to screen space and moves the panel there. On a dirty frame RefreshBubble
 * picks the side and vertical direction from that fresh position, SetupBubble mirrors the pointer
 * and pivot and sets a new offset, and the panel is placed again.
 */
using VeldeFen.Highwater.Game.Characters;
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Dialog
{
    public class DialogueBubblePositioner : MonoBehaviour
    {
        #region Constants
        /// <summary>
        /// These are signs for the pointer's x scale: RefreshBubble uses 1 when the panel is on the
        /// right half of the screen and -1 when it is on the left half.
        /// </summary>
        private const short LEFT_DIRECTION = 1;
        private const short RIGHT_DIRECTION = -1;
        #endregion

        #region Variables
        [SerializeField] private RectTransform panel;
        [SerializeField] private RectTransform pointer;
        [SerializeField] private Sprite defaultPointer;
        [SerializeField] private Sprite thoughtPointer;
        [SerializeField] private UnityEngine.UI.Image pointerImage;
        [SerializeField] private TextMeshProUGUI nameText;

        private BubbleInfo currentBubbleInfo;
        private bool isDirty;
        private Camera theCam;

        private Vector3 offset;
        #endregion

        #region Unity Methods
        private void OnEnable()
        {
            AdjustPosition();
        }

        private void LateUpdate()
        {
            AdjustPosition();
            
            if(!isDirty)
            {
                return;
            }

            RefreshBubble();
            // The panel is placed again so the offset just set by SetupBubble takes effect this
            // frame rather than the next.
            AdjustPosition();
            isDirty = false;
        }
        #endregion

        #region Core
        private void AdjustPosition()
        {
            // A default BubbleInfo has no character, so nothing moves until PreparePositioner is
            // called.
            if(currentBubbleInfo.character == null)
            {
                return;
            }

            if(theCam == null)
            {
                theCam = Camera.main;
            }
            var camTransform = theCam.transform;
            var characterPos = currentBubbleInfo.character.GetBubbleRootPosition(currentBubbleInfo.skipCache)
                + camTransform.right * offset.x
                + camTransform.up * offset.y;

            var screenPos = theCam.WorldToScreenPoint(characterPos);
            panel.position = screenPos;
        }
        
        private void SetupBubble(short direction, int up, bool isThought)
        {
            SetPointerImage(isThought);
            
            var scale = pointer.localScale;
            // The pointer flips only when the sign of its x scale differs from direction, so
            // repeated calls with the same direction change nothing. On a flip the anchor x moves
            // to the opposite edge, the pointer's local x is mirrored and the panel's pivot x
            // becomes 1 minus itself.
            if(scale.x * direction < 0f)
            {
                scale.x = direction;
                var position = pointer.localPosition;

                var anchorMax = pointer.anchorMax;
                anchorMax.x = direction < 0 ? 0f : 1f;
                pointer.anchorMax = anchorMax;
                pointer.anchorMin = anchorMax;
                pointer.localPosition = new Vector3(position.x * -1f, position.y, position.z);
                pointer.localScale = scale;

                var pivot = panel.pivot;
                pivot.x = 1f - pivot.x;
                panel.pivot = pivot;
            }
            if(scale.y * up < 0f)
            {
                scale.y *= -1f;
                var position = pointer.localPosition;

                var anchorMax = pointer.anchorMax;
                anchorMax.y = up < 0 ? 1f : 0f;
                pointer.anchorMax = anchorMax;
                pointer.anchorMin = anchorMax;
                pointer.localPosition = new Vector3(position.x, position.y * -1f, position.z);
                pointer.localScale = scale;

                var pivot = panel.pivot;
                // The vertical pivot is set outright rather than mirrored: 1.3 when the bubble
                // points down and 0.1 otherwise.
                pivot.y = up < 0 ? 1.3f : 0.1f;
                panel.pivot = pivot;
            }

            offset.x = direction > 0 ? -0.1f : 0.1f;
            offset.y = up > 0 ? 0.3f : -0.1f;
        }

        public void PreparePositioner(BubbleInfo bubbleInfo)
        {
            this.currentBubbleInfo = bubbleInfo;
            this.offset = Vector3.zero;   
            isDirty = true;
        }

        private void RefreshBubble()
        {
            var position = panel.position;
            short leftOrRight = position.x < Screen.width * 0.5f ? RIGHT_DIRECTION : LEFT_DIRECTION;
            
            bool isTop = position.y > Screen.height * 0.75f;

            // The explicit flags override the screen-side choice; isRight is checked last, so it
            // wins when both are set.
            if(currentBubbleInfo.isLeft)
                leftOrRight = 1;

            if(currentBubbleInfo.isRight)
                leftOrRight = -1;

            // The bubble points down when requested or when the panel is above 75% of the screen
            // height, for example at y 900 on a 1080-pixel screen.
            SetupBubble(leftOrRight, currentBubbleInfo.isDown || isTop ? -1 : 1, currentBubbleInfo.isThought);
            nameText.color = currentBubbleInfo.character.GetCharacterColor();
        }

        private void SetPointerImage(bool isThoughtBubble)
        {
            var target = isThoughtBubble ? thoughtPointer : defaultPointer;
            if(target != pointerImage.sprite)
            {
                pointerImage.sprite = target;
            }
        }
        #endregion
    }

    public struct BubbleInfo
    {
        public readonly ICharacter character;
        public readonly bool isThought;
        public readonly bool isDown;
        public readonly bool isLeft;
        public readonly bool isRight;
        public readonly bool skipCache;

        public BubbleInfo(ICharacter character, bool isThought, bool isDown, bool isLeft, bool isRight, bool skipCache)
        {
            this.character = character;
            this.isDown = isDown;
            this.isLeft = isLeft;
            this.isRight = isRight;
            this.skipCache = skipCache;
            this.isThought = isThought;
        }
    }
}
