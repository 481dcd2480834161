/*
 * Saves the door state of the laser door manager on the same object and restores it when the scene
 * wakes. It then refreshes the buttons and doors to match.
 */
using System;
using VeldeFen.Highwater.Game.Realtime;
using PixelCrushers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VeldeFen.Highwater.SaversSystem
{
    [RequireComponent(typeof(LaserDoorsManager))]
    public class LaserDoorsManagerSaver : Saver
    {
        [Serializable]
        public class Data
        {
            public DoorType doorState;
        }

        private LaserDoorsManager _laserDoorsManager;
        private Data _data = new Data();

        public override void Awake()
        {
            TryGetComponent(out _laserDoorsManager);
            // The key is built from the scene name, e.g. scene Dock gives Dock_LaserDoorManager,
            // so each scene keeps one door state.
            key = SceneManager.GetActiveScene().name + "_LaserDoorManager";
            ApplyData(SaveSystem.currentSavedGameData.GetData(key));
        }

        public override string RecordData()
        {
            _data.doorState = _laserDoorsManager.CurrentDoorState;
            return SaveSystem.Serialize(_data);
        }

        public override void ApplyData(string s)
        {
            if (string.IsNullOrEmpty(s)) return;
            
            var data = SaveSystem.Deserialize<Data>(s, _data);

            if (data == null) return;

            _data = data;
            _laserDoorsManager.CurrentDoorState = _data.doorState;
            // Runs after the state is set, so the scene reflects the restored value.
            _laserDoorsManager.UpdateButtonsAndDoors();
        }
    }
}
