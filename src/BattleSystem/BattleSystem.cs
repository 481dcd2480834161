/*
 * Holds battle placement data and a scene component that keeps a reference to the battle manager.
 * BattlePosition pairs a character with grid coordinates i and j and an orientation. BattleSystem
 * stores the manager passed to Setup and can re-enable that manager's battle camera.
 */
using FMOD.Studio;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using VeldeFen.Library;
using VeldeFen;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.Core;
using System;
using VeldeFen.Highwater.BattleSystem.BattleItems;

namespace VeldeFen.Highwater.BattleSystem{
    [System.Serializable]
    public class BattlePosition{
        [ActorPopup]
        public string character;
        /// <summary>
        /// Grid coordinates of the character's starting cell; the constructor stores them as given,
        /// with no range check.
        /// </summary>
        public int i;
        public int j;
        public int orientation;

        public BattlePosition(string character, int i, int j, int orientation) {
            this.character = character;
            this.i = i;
            this.j = j;
            this.orientation = orientation;
        }
    }


    [SelectionBase]
    public class BattleSystem : MonoBehaviour{
        [SerializeField] private BattleManager battleManager;
        public BattleManager BattleManager => battleManager;

        public void Setup(BattleManager battleManager) {
            this.battleManager = battleManager;
        }
        
        /// <summary>
        /// Checks both the manager and its camera, so calling this before Setup, or with no camera
        /// assigned, does nothing.
        /// </summary>
        public void SetCameraAfterRestart() {
            if (battleManager != null && battleManager.BattleCamera != null) {
                battleManager.BattleCamera.gameObject.SetActive(true);
            }
        }
    }
}
