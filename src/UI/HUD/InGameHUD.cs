using VeldeFen.Highwater.Game;
using UnityEngine;

namespace VeldeFen.Highwater.UI.HUD
{
    public class InGameHUD : MonoBehaviour
    {
        private void Awake()
        {
            LevelManager.OnGameStateChange += GameGameStateChanged;
        }

        private void OnDestroy()
        {
            LevelManager.OnGameStateChange -= GameGameStateChanged;
        }

        private void GameGameStateChanged(GameState newState)
        {
            // The HUD only shows in Realtime and Battle states and is deactivated for any other
            // state.
            gameObject.SetActive(newState is GameState.Realtime or GameState.Battle);
        }
    }
}
