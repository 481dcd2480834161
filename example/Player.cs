// The player's part: clicks a shown button or presses an input action, then lets the frames run until scene loads settle.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Player
    {
        private static int lastLoad;

        static Player() => SceneManager.sceneLoaded += (scene, mode) => lastLoad = Time.frameCount;

        /// <summary>The shown buttons and toggles: active, and not behind a panel that took the focus.</summary>
        public static Selectable[] ShownAll() =>
            Object.FindObjectsOfType<Selectable>().Where(b => (b is Button || b is Toggle) && b.isActiveAndEnabled && b.IsInteractable()).ToArray();

        /// <summary>The shown button or toggle, by its object name or label.</summary>
        public static Selectable Shown(string label) => ShownAll().FirstOrDefault(b => b.name == label || b.GetComponentInChildren<TMP_Text>()?.text == label);

        public static string[] ShownLabels() => ShownAll().Select(b => b.GetComponentInChildren<TMP_Text>()?.text ?? b.name).ToArray();

        /// <summary>Clicks the shown button or toggle of that name or label, else triggers and releases the enabled input action of that name.</summary>
        public static bool Press(string name)
        {
            var button = Shown(name);
            if (button != null)
            {
                ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                return true;
            }
            foreach (var input in Object.FindObjectsOfType<PlayerInput>())
            {
                var action = input.actions?.FindAction(name);
                if (action == null || !action.enabled) continue;
                action.Trigger(1f);
                action.Release();
                return true;
            }
            return false;
        }

        /// <summary>Runs frames until no scene has loaded for five seconds of frames (at most ten minutes of frames).</summary>
        public static void Settle()
        {
            lastLoad = Time.frameCount;
            EngineLoop.RunUntil(() => Time.frameCount - lastLoad >= 300, 36000);
        }
    }
}
