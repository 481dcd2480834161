/*
 * Shows a hint naming the keyboard keys that drive the boat, and hides it once the boat reports
 * movement. A coroutine subscribes to the boat's move event, waits five seconds, and shows the
 * hint if no move has come yet. It then polls hasMove each frame until Moved sets it. The text is
 * a localized string with four binding names substituted in, and it is rebuilt on a language
 * change or on entering the realtime state while the hint is shown.
 */
using System.Collections;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Library.Localization;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

namespace VeldeFen.Highwater.UI.Tutorial
{
    public class DriveBoatHint : MonoBehaviour
    {
        /// <summary>
        /// Each inputBindingKeyboard field holds a binding id, which is compared as a string with
        /// the ids of this action's bindings.
        /// </summary>
        [SerializeField] private InputActionReference inputActionReference;
        [SerializeField] private string inputBindingKeyboard;
        [SerializeField] private string inputBindingKeyboard2;
        [SerializeField] private string inputBindingKeyboard3;
        [SerializeField] private string inputBindingKeyboard4;
        
        [SerializeField] private HintManager hintManager;
        [SerializeField, LocalizedText]
        private string hintKey;
        [SerializeField, LocalizedText]
        private string hintKeyStandalone;
        [SerializeField] private BoatEngine boat;

        private bool showing;
        /// <summary>
        /// Set by Moved and never reset to false here, so after the first move, later calls to
        /// StartHintController finish without showing the hint.
        /// </summary>
        private bool hasMove;


        private void Awake()
        {
            LocalizationManager.Instance.OnLanguageChange += OnLanguageChange;
            LevelManager.OnGameStateChange += OnGameStateChange;
        }

        private void OnGameStateChange(GameState obj)
        {
            if (obj == GameState.Realtime)
            {
                OnLanguageChange();
            }
        }

        private void OnLanguageChange()
        {
            // Only rewrite text that is on screen and still waiting for a move.
            if (showing && !hasMove)
            {
                hintManager.hint.ChangeText(GetMessage());
            }
        }

        public void StartHintController()
        {
            if (!InputManager.IsControllerInUse)
            {
                // The hint names keyboard bindings, so it is started only when no controller is in
                // use.
                StartCoroutine(ShowHintDelayed());
            }
        }

        IEnumerator ShowHintDelayed()
        {
            // Subscribing before the delay lets a move during the five seconds cancel the hint
            // before it appears.
            boat.OnMoveStatusChanged += Moved;
            yield return new WaitForSeconds(5f);
            
            if (!hasMove)
            {
                // Infinite duration keeps the hint visible until the explicit Hide below.
                hintManager.hint.Show(GetMessage(), float.PositiveInfinity);
                showing = true;
            }

            while (!hasMove)
            {
                yield return null;
            }
            
            // Reached even if the hint was never shown, when the boat moved during the delay.
            hintManager.hint.Hide();
            boat.OnMoveStatusChanged -= Moved;
            showing = false;
        }

        private string GetMessage()
        {
            return GetString(LocalizationManager.Instance.GetString(hintKeyStandalone));
        }


        private string GetString(string hint)
        {
            ReadOnlyArray<InputBinding> inputAction = inputActionReference.action.bindings;
            int index = inputAction.IndexOf(x => x.id.ToString() == inputBindingKeyboard);
            var w = ControllerIcon.ControllerIconHint.GetBindingName(inputAction[index]);

            index = inputAction.IndexOf(x => x.id.ToString() == inputBindingKeyboard2);
            var a = ControllerIcon.ControllerIconHint.GetBindingName(inputAction[index]);

            index = inputAction.IndexOf(x => x.id.ToString() == inputBindingKeyboard3);
            var s = ControllerIcon.ControllerIconHint.GetBindingName(inputAction[index]);

            index = inputAction.IndexOf(x => x.id.ToString() == inputBindingKeyboard4);
            var d = ControllerIcon.ControllerIconHint.GetBindingName(inputAction[index]);
            
            // Example: if the four binding names are w, a, s and d, this gives "W/A/S/D"; each of
            // the three patterns in the text is then replaced, the last one gaining a leading
            // space.
            var wasd = w.ToUpper() + "/" + a.ToUpper() + "/" + s.ToUpper() + "/" + d.ToUpper();
            return hint
                .Replace("W/A/S/D", wasd).Replace("%placeholder%", wasd)
                .Replace("%placeholder %", (" " + wasd));
        }

        private void OnDestroy()
        {
            boat.OnMoveStatusChanged -= Moved;
            LocalizationManager.Instance.OnLanguageChange -= OnLanguageChange;
            LevelManager.OnGameStateChange -= OnGameStateChange;
        }

        private void Moved()
        {
            hasMove = true;
        }
    }
}
