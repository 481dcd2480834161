/*
 * Speeds a battle up to three times normal speed while the player holds space, the gamepad east
 * button or a touch, but only while the current battle is not accepting input. The active battle
 * comes from BattleManager's static start and finish events, which are subscribed in Awake and
 * released in OnDestroy. Input is polled every frame. gameSpeed is only ever 1 or 3, so the
 * comparisons against 2 separate the two states. ffImage is visible only at fast speed.
 */
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.Inputs;
using UnityEngine;
using UnityEngine.InputSystem;

namespace VeldeFen.Highwater.Game
{

    public class FastForwardController : MonoBehaviour
    {
        [SerializeField] private GameObject ffImage;
        private IBattleInput currentBattle;
        private float gameSpeed;

        private void Awake()
        {
            gameSpeed = 1;
            BattleManager.BattleStarted += BattleStarted;
            BattleManager.BattleFinished += BattleFinished;
            ffImage.SetActive(false);
        }

        private void OnDestroy()
        {
            BattleManager.BattleStarted -= BattleStarted;
            BattleManager.BattleFinished -= BattleFinished;
        }

        private void BattleStarted(BattleManager battleManager)
        {
            currentBattle = battleManager;
        }

        private void BattleFinished(BattleManager battleManager)
        {
            currentBattle = null;
            SetNormalSpeed();
        }

        private void SetNormalSpeed()
        {
            gameSpeed = 1;
            // A timeScale of 0 is left untouched, so a frozen game stays frozen while gameSpeed
            // still switches.
            if (Time.timeScale != 0) Time.timeScale = gameSpeed;
            ffImage.SetActive(false);
        }

        private void SetFfSpeed()
        {
            gameSpeed = 3;
            ffImage.SetActive(true);
            if (Time.timeScale != 0) Time.timeScale = gameSpeed;
        }

        private void Update()
        {
            CheckForFf();
        }

        private void CheckForFf()
        {
            if (currentBattle == null) return;

            if (currentBattle.IsInputAllowed)
            {
                // Once input is allowed again, fast speed is dropped even if the button is still
                // held.
                if (gameSpeed > 2) SetNormalSpeed();
                return;
            }

            // Each device may be absent, so a null device counts as not pressed.
            var shouldFF = UnityEngine.InputSystem.Keyboard.current?.spaceKey.isPressed ?? false;
            shouldFF = shouldFF || (Gamepad.current?.buttonEast.isPressed ?? false);
            shouldFF = shouldFF || (Touchscreen.current?.primaryTouch.press.isPressed ?? false);

            if (shouldFF && gameSpeed < 2) SetFfSpeed();
            else if (!shouldFF && gameSpeed > 2) SetNormalSpeed();
        }
    }
}
