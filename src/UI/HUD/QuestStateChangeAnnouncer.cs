/*
 * Relays a quest-state change, through a public method, to every subscriber of one static event.
 */
using System;
using UnityEngine;

namespace VeldeFen.Highwater.UI.HUD
{
    public class QuestStateChangeAnnouncer : MonoBehaviour
    {
        public static event Action OnChange;

        public void OnQuestStateChange()
        {
            OnChange?.Invoke();
        }
    }
}
