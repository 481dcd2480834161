/*
 * Routes Unity Input System callbacks to the realtime input component, the panel manager and the
 * inventory and map panels, and switches the PlayerInput's active action map whenever LevelManager
 * reports a new game state. Awake caches six named action maps and the IRealtimeInput on the same
 * GameObject. It hands both InputBoatController instances delegates that forward only while the
 * Exploration map is active, and subscribes to state and control-scheme events that OnDestroy
 * removes. Each state change records the current and previous state, which gate the inventory and
 * map buttons. Control-scheme changes update two static flags shared by every instance.
 */
using System;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.InventoryUI;
using VeldeFen.Highwater.UI.QuestUI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;

namespace VeldeFen.Highwater.Inputs
{
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// These strings are compared against the active control scheme's name, so they must match
        /// the scheme names in the actions asset exactly.
        /// </summary>
        public const string GAMEPAD = "Gamepad";
        public const string KEYBOARD_AND_MOUSE = "Keyboard&Mouse";
        IRealtimeInput realtimeInput;

        [SerializeField] private InputBoatController inputBoatController;
        [SerializeField] private InputBoatController inputCameraController;
        [SerializeField] private IngameMenu inGameMenu;

        [SerializeField] private QuestMap questMap;
        [SerializeField] private InventoryUI inventoryUI;

        [SerializeField] PlayerInput input;

        InputActionMap realtimeActionMap;
        InputActionMap uiActionMap;
        InputActionMap cinematicActionMap;
        InputActionMap dialogActionMap;
        InputActionMap battleActionMap;
        InputActionMap takePhotoActionMap;

        private GameState lastGameState;
        private GameState currentState; 
        
        /// <summary>
        /// Static backing fields shared across all instances; both stay false until the first
        /// control-scheme change arrives.
        /// </summary>
        private static bool _IS_CONTROLLER_IN_USE;
        private static bool _IS_KEYBOARD_IN_USE;

        public static bool IsControllerInUse
        {
            get => _IS_CONTROLLER_IN_USE;
            set => _IS_CONTROLLER_IN_USE = value;
        }

        public static bool IsKeyboardInUse
        {
            get => _IS_KEYBOARD_IN_USE;
            set => _IS_KEYBOARD_IN_USE = value;
        }

        void Awake()
        {
            realtimeInput = GetComponent<IRealtimeInput>();

            // Maps are looked up by name, so these strings must match the map names in the
            // PlayerInput's actions asset.
            realtimeActionMap = input.actions.FindActionMap("Exploration");
            uiActionMap = input.actions.FindActionMap("UI");
            cinematicActionMap = input.actions.FindActionMap("Cinematic");
            dialogActionMap = input.actions.FindActionMap("Dialog");
            battleActionMap = input.actions.FindActionMap("Battle");
            takePhotoActionMap = input.actions.FindActionMap("TakePhoto");
            // Movement fed through the boat controllers goes through MoveDirection and
            // MoveCameraDirection, which drop it unless the Exploration map is current.
            inputBoatController.Setup(MoveDirection);
            inputCameraController.Setup(MoveCameraDirection);
            
            InputUser.onChange += OnInputUserChanged;
            
            LevelManager.OnGameStateChange += OnGameStateChanged;
        }

        void OnDestroy()
        {
            LevelManager.OnGameStateChange -= OnGameStateChanged;
            
            InputUser.onChange -= OnInputUserChanged;
        }

        void OnGameStateChanged(GameState newState)
        {
            // Any state without an entry throws, so a new GameState needs a mapping here;
            // PreparingForBattle, LoadingTransition and GamePaused all share the UI map.
            input.currentActionMap = newState switch
            {
                GameState.Realtime => realtimeActionMap,
                GameState.Cinematic => cinematicActionMap,
                GameState.Dialog => dialogActionMap,
                GameState.PreparingForBattle => uiActionMap,
                GameState.Battle => battleActionMap,
                GameState.LoadingTransition => uiActionMap,
                GameState.GamePaused => uiActionMap,
                GameState.TakePhoto => takePhotoActionMap,
                _ => throw new ArgumentOutOfRangeException(nameof(newState), newState, null)
            };

            // Zeroes movement and camera input on leaving Realtime so the last nonzero vector is
            // not left applied while another map is active.
            if (newState != GameState.Realtime)
            {
                realtimeInput.OnMove(Vector2.zero, false);
                realtimeInput.OnMoveCamera(Vector2.zero, false);
            }
            
            // For Realtime then GamePaused, this leaves lastGameState Realtime and currentState
            // GamePaused, which the inventory and map handlers test.
            lastGameState = currentState;
            currentState = newState;
        }

        void OnInputUserChanged(InputUser user, InputUserChange change, InputDevice arg3)
        {
            // Device pairing and other user changes are ignored; only a scheme switch updates the
            // flags.
            if (change != InputUserChange.ControlSchemeChanged) return;
            
            // A null scheme, or a scheme with any other name, leaves both flags false.
            IsControllerInUse = user.controlScheme?.name == GAMEPAD;
            IsKeyboardInUse = user.controlScheme?.name == KEYBOARD_AND_MOUSE;
        }

        [UsedImplicitly]
        public void Move(InputAction.CallbackContext context)
        {
            // Performed forwards the stick value and canceled sends zero, so releasing the stick
            // stops movement; the started phase is ignored.
            if(context.performed)
                realtimeInput.OnMove(context.ReadValue<Vector2>(), false);
            else if (context.canceled)
                realtimeInput.OnMove(Vector2.zero, false);
        }

        [UsedImplicitly]
        public void MoveGround(InputAction.CallbackContext context)
        {
            if(context.performed)
                realtimeInput.OnMoveGround(context.ReadValue<Vector2>());
            else if (context.canceled)
                realtimeInput.OnMoveGround(Vector2.zero);
        }

        [UsedImplicitly]
        public void MoveCamera(InputAction.CallbackContext context)
        {
            if (context.performed)
                realtimeInput.OnMoveCamera(context.ReadValue<Vector2>(), false);
            else if (context.canceled) realtimeInput.OnMoveCamera(Vector2.zero, false);
        }

        [UsedImplicitly]
        public void Interact(InputAction.CallbackContext context)
        {
            // Acts only when the callback is performed and the control reads as pressed.
            if(context.performed && context.ReadValueAsButton())
                realtimeInput.Interact();
        }

        [UsedImplicitly]
        public void Unstuck(InputAction.CallbackContext context)
        {
            if(context.performed && context.ReadValueAsButton())
                realtimeInput.Unstuck();
        }
        
        [UsedImplicitly]
        public void Pause(InputAction.CallbackContext context)
        {
            if(context.performed && context.ReadValueAsButton())
                inGameMenu.Show();
        }

        [UsedImplicitly]
        public void OnCancelPressed(InputAction.CallbackContext context)
        {
            if (context.performed && context.ReadValueAsButton())
            {
                PanelManager.CancelPressed();
            }
        }

        [UsedImplicitly]
        public void OnInventoryPressed(InputAction.CallbackContext context)
        {
            if (context.performed && context.ReadValueAsButton())
            {
                // Both story and panel checks must pass; an open quest map blocks the inventory,
                // and OnMapPressed mirrors this, so neither button opens one panel over the other.
                if (!SaveSystemValues.IsBoatDrivingStory) return;

                if (questMap.gameObject.activeInHierarchy) return;
                
                // For example, with currentState GamePaused, lastGameState Realtime and the
                // inventory active, Show is called again. Outside Realtime with no such history,
                // the press does nothing.
                if (currentState == GameState.Realtime || 
                    (lastGameState == GameState.Realtime && inventoryUI.gameObject.activeInHierarchy))
                {
                    inventoryUI.Show();
                }
            }
        }

        [UsedImplicitly]
        public void OnMapPressed(InputAction.CallbackContext context)
        {
            if (context.performed && context.ReadValueAsButton())
            {
                if (!SaveSystemValues.IsBoatDrivingStory) return;
                
                if (inventoryUI.gameObject.activeInHierarchy) return;
                
                // Same rule as the inventory: Realtime now, or Realtime just before with the quest
                // map already active.
                if (currentState == GameState.Realtime || 
                    (lastGameState == GameState.Realtime && questMap.gameObject.activeInHierarchy))
                {
                    questMap.Show();
                }
            }
        }
        
        [UsedImplicitly]
        public void UIMove(InputAction.CallbackContext context)
        {
            // Unlike Move, there is no zero on cancel; only performed values reach PanelManager.
            if(context.performed)
                PanelManager.Move(context.ReadValue<Vector2>());
        }
        
        [UsedImplicitly]
        public void SecondaryMove(InputAction.CallbackContext context)
        {
            // This action's value is read as a single float axis rather than a vector.
            if(context.performed)
                PanelManager.SecondaryMovement(context.ReadValue<float>());
        }
        
        [UsedImplicitly]
        public void ActionSelect(InputAction.CallbackContext context)
        {
            if(context.performed && context.ReadValueAsButton())
                PanelManager.ActionSelect();
        }

        /// <summary>
        /// Delegate given to inputBoatController; it passes true as the second argument, while the
        /// action callbacks pass false.
        /// </summary>
        void MoveDirection(Vector2 moveVector)
        {
            if (input.currentActionMap == realtimeActionMap)
                realtimeInput.OnMove(moveVector, true);
        }

        void MoveCameraDirection(Vector2 moveVector)
        {
            if (input.currentActionMap == realtimeActionMap)
                realtimeInput.OnMoveCamera(moveVector, true);
        }
        
        /// <summary>
        /// Calls Interact with no phase, button or action-map check, unlike the Interact callback.
        /// </summary>
        public void HandlePrimaryAction()
        {
            realtimeInput.Interact();
        }
    }
}
