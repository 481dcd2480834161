/*
 * Runs the end-of-game credits sequence. StartCredits launches a coroutine that fades a logo in
 * and out, fills and shows CreditsUI, waits for its scroll to finish, then returns to the main
 * menu through IngameMenu. The UnityEvent fires right after the coroutine starts, not when the
 * credits end.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Scenes;
using FMOD.Studio;
using FMODUnity;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using VeldeFen.Highwater.Sound;

namespace VeldeFen.Highwater.UI.Messages
{
    public class Credits : MonoBehaviour
    {
        [SerializeField] private Image quateviaLogo;
        [SerializeField] private IngameMenu menu;
        [SerializeField] private CreditsUI creditsUI;
        public UnityEvent onStartCreditsEvent;
        [UsedImplicitly]
        public void StartCredits()
        {
            StartCoroutine(ShowCredits());
            onStartCreditsEvent?.Invoke();
        }

        private IEnumerator ShowCredits()
        {
            yield return new WaitForSeconds(1);
            Color color = quateviaLogo.color;
            color.a = 0;
            while (color.a < 1)
            {
                // Alpha rises by 2 per second, so each fade takes about half a second. The loop
                // can overshoot past 1, so alpha is set to exactly 1 after it.
                color.a += Time.deltaTime * 2;
                quateviaLogo.color = color;
                yield return null;
            }
            color.a = 1;
            quateviaLogo.color = color;

            yield return new WaitForSeconds(3);

            // The fade-out runs until alpha reaches zero or below, and then the sequence waits
            // half a second before the text appears.
            while (color.a >0)
            {
                color.a -= Time.deltaTime * 2;
                quateviaLogo.color = color;
                yield return null;
            }

            yield return new WaitForSeconds(0.5f);
            
            creditsUI.SetText();
            creditsUI.gameObject.SetActive(true);

            // Waiting on the nested coroutine keeps GoToMainMenu from running until the scroll and
            // its end delay are over.
            yield return StartCoroutine(creditsUI.ScrollText());
            
            menu.GoToMainMenu();
        }
    }
}
