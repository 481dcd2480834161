/*
 * Shows which cinematics are playing. Each OnCinematicStarted call records the asset name, the
 * player and whether it stops gameplay, subscribes to that player's finish event and redraws the
 * text. When the player finishes, every entry for it is removed and the text is redrawn.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game;
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.UI.DebugUtils
{
    public class DebugUIForCinematics : MonoBehaviour
    {
        #region Variables
        [SerializeField] private TextMeshProUGUI textMeshProUGUI;

        private readonly List<CinematicPlayerDebug> cinematicPlayerDebugs = new List<CinematicPlayerDebug>();

        private class CinematicPlayerDebug
        {
            public string currentName;
            public bool stopGameplay;
            public CinematicPlayer cinematicPlayer;
        }
        
        private static bool _isVisible = false;
        #endregion

        #region Core
        public void OnCinematicStarted(string cinematicAsset, CinematicPlayer cinematicPlayer, bool stopsGameplay)
        {
            var cinematic = cinematicPlayer;
            var cinematicPlayerDebug = new CinematicPlayerDebug()
            {
                cinematicPlayer = cinematicPlayer,
                currentName = cinematicAsset,
                stopGameplay = stopsGameplay
            };
            // The lambda captures this player, so the finish handler can find its entries by
            // reference.
            cinematicPlayer.OnCinematicFinished += () => OnCinematicFinished(cinematic);
            
            cinematicPlayerDebugs.Add(cinematicPlayerDebug);
            UpdateText();
        }

        private void OnCinematicFinished(CinematicPlayer cinematicPlayer)
        {
            // RemoveAll drops every entry that shares this player, so a player started twice loses
            // both lines on its first finish.
            cinematicPlayerDebugs.RemoveAll(p => p.cinematicPlayer == cinematicPlayer);
            UpdateText();
        }

        private void UpdateText()
        {
            // The text is rebuilt from scratch on each change: entries "Intro" (stopping gameplay)
            // and "Boat" give the lines "*Intro" and "Boat".
            textMeshProUGUI.text = "";
            foreach(var a in cinematicPlayerDebugs)
            {
                textMeshProUGUI.text += (a.stopGameplay ? "*" : "") + a.currentName + "\n";
            }
        }
        #endregion
    }
}
