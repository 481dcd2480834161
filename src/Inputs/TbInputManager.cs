/*
 * Routes battle input to the battle manager, its camera and whichever UI manager is active. The
 * component stays disabled until a battle starts, so Update and LateUpdate run only while a battle
 * supplies inputs, camera and board. Input System callbacks either store stick, rotate and zoom
 * values for the per-frame camera code or, when input is allowed, forward button presses to the PC
 * UI if it is active and otherwise to the mobile UI. Each frame Update resolves taps and clicks
 * and then moves the camera; LateUpdate then reads the node under the camera's focus.
 */
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.UI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem.Users;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;
using TouchPhase = UnityEngine.InputSystem.TouchPhase;

namespace VeldeFen.Highwater.Inputs
{
    public class TbInputManager : MonoBehaviour
    {
        /// <summary>
        /// Static so other code can read it; set whenever the input user's control scheme changes.
        /// </summary>
        public static bool IsControllerInUse { get; private set; }
        
        private const int MOVE_SPEED = 10;
        private const int ROTATION_SPEED_MOUSE = 10;
        private const int ROTATION_SPEED = 100;
        private const int ZOOM_SPEED = 2000;
        private const int ZOOM_SPEED_MOUSE = 100;

        /// <summary>
        /// Set when a press starts over UI; blocks drag moves until that press is released.
        /// </summary>
        private bool wasPressOnUI;
        private Camera mainCamera;
        /// <summary>
        /// Screen position of the last drag sample, shared by mouse and touch dragging. Each drag
        /// step measures from it and then replaces it.
        /// </summary>
        private Vector2 lastInputPosition;
        private Vector2 clickStartedAt;
        private Vector2 moveInput;
        private float rotateInput;
        private float zoomInput;
        
        [SerializeField] private UIManager uiInput;
        [SerializeField] private UIManagerPC uiInputPC;

        private IBattleInput inputs;
        private ICameraInput cameraInput;
        private BattleBoard battleBoard;
        private Node focusNode;
        private bool isInCursorMode;
        /// <summary>
        /// Cleared by Update on every frame that input is disallowed. While it is false, the next
        /// frame with touches only reseeds lastInputPosition, so a drag does not jump by the
        /// distance moved while blocked.
        /// </summary>
        private bool wasInputAllowed;

        private void Awake()
        {
            mainCamera = Camera.main;
            BattleManager.BattleStarted += BattleStarted;
            BattleManager.BattleFinished += BattleFinished;
            InputUser.onChange += OnInputUserChanged;
            // Disabled until BattleStarted, because Update and LateUpdate read inputs, cameraInput
            // and battleBoard, which are null before a battle.
            enabled = false;
        }

        private void OnDestroy()
        {
            BattleManager.BattleStarted -= BattleStarted;
            BattleManager.BattleFinished -= BattleFinished;
            InputUser.onChange -= OnInputUserChanged;
        }

        private void OnInputUserChanged(InputUser user, InputUserChange change, InputDevice arg3)
        {
            if (change == InputUserChange.ControlSchemeChanged)
            {
                // Only a scheme named Gamepad counts as a controller, and a null scheme gives
                // false. Controller use also turns on cursor mode, in which the focus node follows
                // the camera.
                IsControllerInUse = user.controlScheme?.name == "Gamepad";
                isInCursorMode = IsControllerInUse;
            }
        }

        private void BattleStarted(BattleManager battleManager)
        {
            // The battle manager itself serves as the battle input target.
            inputs = battleManager;
            cameraInput = battleManager.BattleCamera;
            battleBoard = battleManager.GetBattleBoard();
            enabled = true;
        }

        private void BattleFinished(BattleManager obj)
        {
            enabled = false;
        }

        private void OnEnable()
        {
            // The enhanced touch API used below needs this support enabled, so it is tied to this
            // component's enabled state.
            EnhancedTouchSupport.Enable();
        }
        
        private void OnDisable()
        {
            EnhancedTouchSupport.Disable();
        }
        
        [UsedImplicitly]
        public void Move(InputAction.CallbackContext context)
        {
            // Stored for the per-frame camera code; cancel resets it to zero so the camera stops.
            if (context.performed)
            {
                moveInput = context.ReadValue<Vector2>();
            }
            else if (context.canceled)
            {
                moveInput = Vector2.zero;
            }
        }
        
        [UsedImplicitly]
        public void Rotate(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                rotateInput = context.ReadValue<float>();
            }
            else if (context.canceled)
            {
                rotateInput = 0;
            }
        }
        
        [UsedImplicitly]
        public void Zoom(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                zoomInput = context.ReadValue<float>();
            }
            else if (context.canceled)
            {
                zoomInput = 0;
            }
        }
        
        [UsedImplicitly]
        public void SelectCharacter(InputAction.CallbackContext context)
        {
            // A reading of 0 is ignored; otherwise it is truncated, so 2.0 selects character 2.
            var read= context.ReadValue<float>();
            var val = (int)read;
            if (!context.performed || read == 0 || !inputs.IsInputAllowed)
                return;
            if (uiInputPC.gameObject.activeInHierarchy)
                uiInputPC.SelectCharacter(val);
            else
                uiInput.SelectCharacter(val);
        }
        
        [UsedImplicitly]
        public void Select(InputAction.CallbackContext context)
        {
            var read = context.ReadValue<float>();
            if (!context.performed || read == 0 || !inputs.IsInputAllowed)
                return;
            if (uiInputPC.gameObject.activeInHierarchy)
                uiInputPC.Select((int)read);
            else
                uiInput.Select((int)read);
        }
        
        [UsedImplicitly]
        public void SelectTarget(InputAction.CallbackContext context)
        {
            var val = (int)context.ReadValue<float>();
            // The value is truncated before the check, so readings strictly between -1 and 1 are
            // ignored, while -1 or 1 steps the target.
            if (!context.performed || Mathf.Abs(val) < 1 || !inputs.IsInputAllowed)
                return;
            inputs.SelectTarget(val);
        }
        
        [UsedImplicitly]
        public void Switch(InputAction.CallbackContext context)
        {
            if (!context.performed || !context.ReadValueAsButton() || !inputs.IsInputAllowed)
                return;
            if (uiInputPC.gameObject.activeInHierarchy)
                uiInputPC.SwitchActions();
            else
                uiInput.SwitchActions();
        }
        
        [UsedImplicitly]
        public void Confirm(InputAction.CallbackContext context)
        {
            if (!context.performed || !context.ReadValueAsButton() || !inputs.IsInputAllowed)
                return;
            if (uiInputPC.gameObject.activeInHierarchy)
            {
                // The active UI gets the first chance. When its Confirm returns true the press is
                // consumed; otherwise the focused node is clicked with the current cursor-mode
                // flag.
                if (uiInputPC.Confirm())
                    return;
            }
            else
            {
                if (uiInput.Confirm())
                    return;
            }
            inputs.OnNodeClick(focusNode, isInCursorMode);
        }
        
        [UsedImplicitly]
        public void Cancel(InputAction.CallbackContext context)
        {
            if (!context.performed || !context.ReadValueAsButton() || !inputs.IsInputAllowed)
                return;
            if (uiInputPC.gameObject.activeInHierarchy)
                uiInputPC.Deselect();
            else
                uiInput.Deselect();
        }
        
        [UsedImplicitly]
        public void OpenProps(InputAction.CallbackContext context)
        {
            // While battle input is allowed this opens the prop menu for the focused node. While
            // it is not allowed, the same press shows the inventory instead.
            if (context.performed && context.ReadValueAsButton() && inputs.IsInputAllowed)
            {
                if (uiInputPC.gameObject.activeInHierarchy)
                    uiInputPC.OpenProp(focusNode);
                else
                    uiInput.OpenProp(focusNode);
            } 
            else if (context.performed && context.ReadValueAsButton() && !inputs.IsInputAllowed) {
                if (uiInputPC.gameObject.activeInHierarchy)
                    uiInputPC.ShowInventory();
                else
                    uiInput.ShowInventory();
            }
        }
        
        [UsedImplicitly]
        public void OpenBoosters(InputAction.CallbackContext context)
        {
            if (!context.performed || !context.ReadValueAsButton() || !inputs.IsInputAllowed)
                return;
            // The PC UI shows info on the focused node's active object here, while the mobile UI
            // shows boosters. Mobile object info comes from ShowCharacterDetails.
            if (uiInputPC.gameObject.activeInHierarchy)
                uiInputPC.DisplayObjectInfo(focusNode.GetActiveObject());
            else
                uiInput.ShowBoosters();
        }
        
        [UsedImplicitly]
        public void Focus(InputAction.CallbackContext context)
        {
            if (!context.performed || !context.ReadValueAsButton() || !inputs.IsInputAllowed)
                return;
            inputs.FocusCurrentCharacter();
        }
        
        [UsedImplicitly]
        public void ShowInfo(InputAction.CallbackContext context)
        {
            // Acts only if the action started less than half a second ago in real time. An action
            // started at 10.0 fires at 10.3 (9.8 < 10.0) but not at 10.6.
            if (!context.performed || !inputs.IsInputAllowed || !(Time.realtimeSinceStartup - 0.5f < context.startTime))
                return;
            if (uiInputPC.gameObject.activeInHierarchy)
                uiInputPC.ToggleInfo();
            else
                uiInput.ToggleInfo();
        }
        
        [UsedImplicitly]
        public void ShowCharacterDetails(InputAction.CallbackContext context)
        {
            // Mobile UI only: shows info on the focused node's active object.
            if (!context.performed || !context.ReadValueAsButton() || !inputs.IsInputAllowed || uiInputPC.gameObject.activeInHierarchy)
                return;
            uiInput.DisplayObjectInfo(focusNode.GetActiveObject());
        }
        
        [UsedImplicitly]
        public void ShowObjective(InputAction.CallbackContext context)
        {
            if (!context.performed || !context.ReadValueAsButton() || !inputs.IsInputAllowed)
                return;
            if (uiInputPC.gameObject.activeInHierarchy)
                uiInputPC.ShowObjective();
            else
                uiInput.ShowObjective();
        }
        
        
        
        private void Update()
        {
            // Clearing wasInputAllowed here makes the touch handler reseed its drag position when
            // input resumes.
            if (!inputs.IsInputAllowed)
            {
                wasInputAllowed = false;
                return;
            }
            // Taps and clicks reach the board only when the active UI reports input enabled;
            // camera movement runs either way.
            if ((uiInputPC.gameObject.activeInHierarchy && uiInputPC.IsInputEnabled()) || uiInput.gameObject.activeInHierarchy && uiInput.IsInputEnabled())
                HandleClicks();
            HandleCameraInput();
        }

        private void LateUpdate()
        {
            if (!inputs.IsInputAllowed)
                return;
            // Runs after Update, so the node is sampled at the camera focus after this frame's
            // camera moves.
            focusNode = battleBoard.GetNodeAtPosition(cameraInput.FocusPosition);
            // Over a sunken tile the camera height follows the board's own y; otherwise it follows
            // the node's world y.
            cameraInput.AdjustVerticalPosition(focusNode.tileLevel == TileLevel.Sunken ? battleBoard.transform.position.y : focusNode.WorldPosition.y);
            var isInTutorial = uiInputPC.gameObject.activeInHierarchy && uiInputPC.IsTutorialInProgress() || uiInput.gameObject.activeInHierarchy && uiInput.IsTutorialInProgress();
            // Focus moves to the node under the camera only in cursor mode and only when it
            // differs by reference from the current one. It does not move during a camera
            // transition or a tutorial.
            if (isInCursorMode && ReferenceEquals(inputs.FocusNode, focusNode) == false && !cameraInput.IsInTransition && !isInTutorial)
                inputs.OnFocusNode(focusNode);
        }

        private void HandleClicks()
        {
            // Pointer data
            Vector2 position = Vector2.zero;
            // A click counts only from a single touch ending as a tap or from a left mouse
            // release.
            var isTapValid = false;

            // Handle mobile input
            if (Touch.activeTouches.Count == 1)
            {
                if (Touch.activeTouches[0].phase == TouchPhase.Ended)
                    if (Touch.activeTouches[0].isTap)
                    {
                        position = Touch.activeTouches[0].screenPosition;
                        isTapValid = true;
                    }
            }

            // Handle mouse input
            if (Mouse.current?.leftButton.wasPressedThisFrame ?? false)
            {
                clickStartedAt = Mouse.current?.position.ReadValue() ?? Vector2.zero;
            }
            
            if (Mouse.current?.leftButton.wasReleasedThisFrame ?? false)
            {
                position = Mouse.current?.position.ReadValue() ?? Vector2.zero;
                // A mouse release counts as a click only when it is under 1 pixel from the press
                // point, so a drag of (3,4), distance 5, is not a click. A mouse release also
                // overrides any touch tap position found this frame.
                isTapValid = (position - clickStartedAt).sqrMagnitude < 1f;
            }

            // Presses over UI are left to the UI.
            if (!isTapValid || UIUtils.IsPointerOverUIObject(position))
                return;

            // Casts a ray of up to 1000 units that hits only the UI and Unit layers. A UI-layer
            // hit is treated as a tile and its node is clicked, any other hit is treated as a
            // unit, and a miss reports an empty click.
            if (Physics.Raycast(mainCamera.ScreenPointToRay(position), out RaycastHit hit, 1000, (1 << LayerMask.NameToLayer("UI")) | (1 << LayerMask.NameToLayer("Unit"))))
            {
                var hitObject = hit.collider.gameObject;

                if (hitObject.layer == LayerMask.NameToLayer("UI"))
                {
                    inputs?.OnNodeClick(hitObject.GetComponent<Tile>().Node, false);
                }
                else
                {
                    inputs?.OnUnitClicked(hitObject.GetComponent<BattleSystem.Units.Unit>());
                }
            }
            else
            {
                inputs?.OnNothingClicked();
            }
        }

        private void HandleCameraInput()
        {
            // A true result means touch handled the frame, so mouse and stick camera input is
            // skipped.
            if (HandleTouchCameraInput())
                return;

            // With a mouse present, both mouse input and stored stick values are read; without
            // one, only the stored stick values move the camera.
            if (Mouse.current != null)
                HandleMouseKeyboardGamepadInput();
            else
                HandleGamepadInputMobile();
        }

        private void HandleMouseKeyboardGamepadInput()
        {
            HandleZoom();
            HandleRotation();
            HandleMove();
        }

        private void HandleGamepadInputMobile()
        {
            HandleZoomGamepad();
            HandleRotationGamepad();
            HandleMoveGamepad();
        }

        private void HandleMove()
        {
            // Press, release, held drag and stick move are exclusive branches. The stick moves the
            // camera only when the left button is neither changing nor dragging.
            if (Mouse.current.leftButton.wasPressedThisFrame)
            {
                if (UIUtils.IsPointerOverUIObject(Mouse.current.position.ReadValue()))
                {
                    wasPressOnUI = true;
                }
                else
                {
                    lastInputPosition = Mouse.current.position.ReadValue();
                }
            }
            else if (Mouse.current.leftButton.wasReleasedThisFrame)
            {
                wasPressOnUI = false;
            }
            else if (!wasPressOnUI && Mouse.current.leftButton.isPressed)
            {
                DragMoveInternal(Mouse.current.position.ReadValue());
            }
            else
            {
                if (moveInput.sqrMagnitude > 0)
                {
                    // The stick value is turned into a world direction relative to the camera,
                    // negated and scaled by 10 units per second; at deltaTime 0.02 a full push
                    // moves 0.2.
                    cameraInput?.Move(-InputUtil.CalculateWorldMoveInput(moveInput, mainCamera) * (MOVE_SPEED * Time.deltaTime));
                }
            }
        }
        
        private void HandleMoveGamepad()
        {
            if (moveInput.sqrMagnitude > 0)
            {
                cameraInput?.Move(-InputUtil.CalculateWorldMoveInput(moveInput, mainCamera) * (MOVE_SPEED * Time.deltaTime));
            }
        }
        
        private void HandleRotation()
        {
            if (Mouse.current.rightButton.isPressed)
            {
                // A right mouse drag takes precedence over the rotate action. It uses the
                // horizontal mouse delta times 10 times deltaTime, not negated, while the action
                // value is negated and scaled by 100 per second.
                cameraInput.Rotate(Mouse.current.delta.ReadValue().x * ROTATION_SPEED_MOUSE * Time.deltaTime);
            } 
            else if(Mathf.Abs(rotateInput) > 0)
            {
                 cameraInput?.Rotate(-rotateInput * ROTATION_SPEED * Time.deltaTime);
            }
        }

        private void HandleRotationGamepad()
        {
            if(Mathf.Abs(rotateInput) > 0)
            {
                cameraInput?.Rotate(-rotateInput * ROTATION_SPEED * Time.deltaTime);
            }
        }
        private void HandleZoom()
        {
            var mouseScroll = Mouse.current.scroll.y.ReadValue();
            if(Mathf.Abs(mouseScroll) > 0)
            {
                // Scroll takes precedence over the zoom action. A scroll of 120 at deltaTime 0.02
                // zooms by 120 × 100 × 0.02 = 240, while a full zoom action gives 2000 × 0.02 =
                // 40.
                cameraInput?.Zoom(mouseScroll * ZOOM_SPEED_MOUSE * Time.deltaTime);
            }
            else if (Mathf.Abs(zoomInput) > 0)
            {
                cameraInput?.Zoom(zoomInput * ZOOM_SPEED * Time.deltaTime);
            }
        }
        
        private void HandleZoomGamepad()
        {
            if (Mathf.Abs(zoomInput) > 0)
            {
                cameraInput?.Zoom(zoomInput * ZOOM_SPEED * Time.deltaTime);
            }
        }

        private bool HandleTouchCameraInput()
        {
            // On the first frame with touches after input was blocked, this only seeds
            // lastInputPosition from the single touch or the two-finger midpoint and consumes the
            // frame. With three or more touches wasInputAllowed stays false, so every such frame
            // is consumed.
            if (Touch.activeTouches.Count > 0 && !wasInputAllowed)
            {
                if (Touch.activeTouches.Count == 1)
                {
                    lastInputPosition = Touch.activeTouches[0].screenPosition;
                    wasInputAllowed = true;
                    return true;
                }

                if (Touch.activeTouches.Count == 2)
                {
                    lastInputPosition = (Touch.activeTouches[0].screenPosition + Touch.activeTouches[1].screenPosition) / 2f;
                    wasInputAllowed = true;
                    return true;
                }
                return true;
            }
            
            // From here touch processing never consumes the frame, so mouse and stick camera input
            // also run.
            wasInputAllowed = true;
            if (Touch.activeTouches.Count == 2)
            {
                Zoom();
                RotateGesture();
                // When one of the two fingers lifts, the drag origin moves to the remaining finger
                // so the following one-finger drag starts where it is. A newly placed finger
                // resets the origin to the midpoint; otherwise the midpoint drags the camera.
                if (Touch.activeTouches[0].phase is TouchPhase.Ended or TouchPhase.Canceled)
                    lastInputPosition = Touch.activeTouches[1].screenPosition;
                else if (Touch.activeTouches[1].phase is TouchPhase.Ended or TouchPhase.Canceled)
                    lastInputPosition = Touch.activeTouches[0].screenPosition;
                else if (Touch.activeTouches[0].phase == TouchPhase.Began || Touch.activeTouches[1].phase == TouchPhase.Began)
                    lastInputPosition = (Touch.activeTouches[0].screenPosition + Touch.activeTouches[1].screenPosition) / 2f;
                else
                    DragMoveInternal((Touch.activeTouches[0].screenPosition + Touch.activeTouches[1].screenPosition) / 2f);
            } 
            else if (Touch.activeTouches.Count == 1)
            {
                if (Touch.activeTouches[0].phase == TouchPhase.Began)
                {
                    // A touch starting over UI blocks dragging until it ends, and it consumes this
                    // frame.
                    if (UIUtils.IsPointerOverUIObject(Touch.activeTouches[0].screenPosition))
                    {
                        wasPressOnUI = true;
                        return true;
                    }
                    lastInputPosition = Touch.activeTouches[0].screenPosition;
                }
                else if (Touch.activeTouches[0].phase == TouchPhase.Ended)
                    wasPressOnUI = false;
                else if(!wasPressOnUI)
                {
                    if (Touch.activeTouches[0].phase == TouchPhase.Moved)
                    {
                        DragMoveInternal(Touch.activeTouches[0].screenPosition);
                    }
                }
            }
            return false;
        }

        private void DragMoveInternal(Vector2 inputPosition)
        {
            if (cameraInput == null)
                return;

            // Both screen points are projected onto the horizontal plane at the camera's plane
            // height, and the camera is moved by the new world point minus the old one.
            var worldDelta = GetPlaneIntersection(cameraInput.GetPlaneY(), inputPosition) - GetPlaneIntersection(cameraInput.GetPlaneY(), lastInputPosition);
            lastInputPosition = inputPosition;
            cameraInput?.Move(worldDelta);
        }

        private void RotateGesture()
        {
            var touch0 = Touch.activeTouches[0];
            var touch1 = Touch.activeTouches[1];
            // Runs only while the first finger moved. Previous positions are current positions
            // minus delta, and the signed angle about the screen normal between the old and new
            // finger-0-to-finger-1 vectors is passed in degrees: old (100,0) to new (0,100) gives
            // 90.
            if (touch0.phase == TouchPhase.Moved)
            {
                var screenPos0 = touch0.screenPosition;
                var screenPos1 = touch1.screenPosition;
                var delta0 = touch0.screenPosition - touch0.delta;
                var signedAngle = Vector3.SignedAngle(touch1.screenPosition - touch1.delta - delta0, screenPos1 - screenPos0, Vector3.forward);
                cameraInput?.Rotate(signedAngle);
            }
        }

        private void Zoom()
        {
            var touch0 = Touch.activeTouches[0];
            var touch1 = Touch.activeTouches[1];
            
            var deltaPosition0 = touch0.screenPosition - touch0.delta;
            var deltaPosition1 = touch1.screenPosition - touch1.delta;
            // The zoom amount is the current finger distance minus the previous distance in
            // pixels, unscaled by time. Spreading from 200 to 230 gives +30; pinching gives a
            // negative value.
            var delta = (deltaPosition0 - deltaPosition1).magnitude;
            var delta2 = (touch0.screenPosition - touch1.screenPosition).magnitude - delta;
            cameraInput?.Zoom(delta2);
        }

        private Vector3 GetPlaneIntersection(float planeY, Vector2 screenPosition)
        {
            var ray = mainCamera.ScreenPointToRay(screenPosition);
            // Scaling the direction so its y is 1 and stepping back by the height above the plane
            // lands on y = planeY. For origin y 10, plane 0 and direction (0,-0.707,0.707), the
            // result is 10 units ahead along z at y 0.
            var planeOffset = ray.origin.y - planeY;
            var projection = ray.direction / ray.direction.y;
            return ray.origin - projection * planeOffset;
        }
    }
}
