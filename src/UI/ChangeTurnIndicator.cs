/*
 * Shows a short banner announcing whose turn it is and tells listeners when it closes. The
 * coroutine runs on uiContext because this object may be inactive until the coroutine switches it
 * on.
 */
using System;
using System.Collections;
using VeldeFen.Library.Localization;
using VeldeFen.Library.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using PixelCrushers.DialogueSystem;

namespace VeldeFen.Highwater.UI
{
    public class ChangeTurnIndicator : MonoBehaviour
    {
        [SerializeField] TMP_Text title;
        [SerializeField] Image background;
        [SerializeField] Sprite playerTurnBack;
        [SerializeField] Sprite enemyTurnBack;

        int hintIndex;
        float initialWaitTime = 1;

        public event Action<bool, Action> OnIndicatorClosed;
        bool isMyTurn { get; set; }

        public void SetTurn(bool isMyTurn, bool isFriendlyTurn, MonoBehaviour uiContext, Action onFinish, Action onShown)
        {
            this.isMyTurn = isMyTurn;

            if (isMyTurn || isFriendlyTurn)
            {
                // A friendly turn takes the comrade label even when isMyTurn is also true; both
                // cases share the player background.
                title.text = LocalizationManager.Instance.GetString(isFriendlyTurn ? "comrade_turn_label" : "your_turn_label");
                background.sprite = playerTurnBack;
            }
            else
            {
                title.text = LocalizationManager.Instance.GetString("enemy_turn_label");

                background.sprite = enemyTurnBack;
            }

            uiContext.StartCoroutine(ShowAndDisableMessage(1, onFinish, onShown));
        }


        private IEnumerator ShowAndDisableMessage(float seconds, Action onFinish, Action onShown)
        {
            // Only the first banner waits one second before appearing; initialWaitTime is zero for
            // every later call.
            yield return new WaitForSeconds(initialWaitTime);
            initialWaitTime = 0;
            gameObject.SetActive(true);
            onShown?.Invoke();
            yield return new WaitForSeconds(seconds);
            gameObject.SetActive(false);
            // onFinish is not run here but handed to listeners along with isMyTurn as it stands at
            // closing, so a second SetTurn before this point changes the reported value.
            OnIndicatorClosed?.Invoke(isMyTurn, onFinish);
        }
    }
}
