/*
 * Marks a scene point tied to a list of quest names and announces itself through the static
 * Register event in Awake. Its position starts as the transform's. In Start it is replaced by the
 * Dock's docking position when a Dock component is present. RefreshQuestState caches whether any
 * quest is active and can switch the dock on or off from quest state.
 */
using VeldeFen.Highwater.Game.Realtime.Docks;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.Locations
{
    public class ImportantLocation : MonoBehaviour
    {
        [SerializeField]
        [QuestPopup]
        private List<string> quests;
        [SerializeField]
        private bool dockActiveWhenQuestActive;
        [SerializeField]
        private bool dockActiveWhenQuestSuccess;
        [SerializeField]
        private bool isOptional;
        public bool IsOptional => isOptional;

        private Dock myDock;
        private bool hasDock;

        private bool isActive;
        
        private Vector3 position;
        
        public static event Action<ImportantLocation> Register;

        private void Awake()
        {
            // Only listeners already subscribed when this Awake runs receive the registration.
            Register?.Invoke(this);
            position = transform.position;
        }

        private void Start()
        {
            
            if (TryGetComponent(out myDock))
            {
                hasDock = true;
                position  = myDock.GetBoatDockingPosition();
            }
            RefreshQuestState();
            

        }

        /// <summary>
        /// Returns the value cached by the last RefreshQuestState call, not a live query.
        /// </summary>
        public bool IsQuestActive()
        {
            return isActive;
        }

        public void RefreshQuestState()
        {
            isActive = IsAnyQuestActive();


            if (hasDock)
            {
                // With neither flag set, the dock's enabled state is left untouched.
                if (dockActiveWhenQuestActive || dockActiveWhenQuestSuccess)
                {
                    // E.g. with only dockActiveWhenQuestActive set, an active quest enables the
                    // dock, and once the quest succeeds and is no longer active the dock is
                    // disabled.
                    myDock.enabled = (dockActiveWhenQuestActive && isActive)
                                     || (dockActiveWhenQuestSuccess && IsAnyQuestSuccessful());
                }
            }
        }

        /// <summary>
        /// An empty quest list gives false here and in IsAnyQuestActive.
        /// </summary>
        private bool IsAnyQuestSuccessful()
        {
            for (int i = 0; i < quests.Count; i++)
            {
                if (QuestLog.IsQuestSuccessful(quests[i])) return true;
            }
            return false;
        }

        private bool IsAnyQuestActive()
        {
            for (int i = 0; i < quests.Count; i++)
            {
                if (QuestLog.IsQuestActive(quests[i])) return true;
            }

            return false;
        }

        public Vector3 GetPosition()
        {
            return position;
        }
    }
}
