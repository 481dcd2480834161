/*
 * Holds the scene-wide active door colour and applies it to every LaserDoor and
 * LaserDoorsPanelButton. Start collects them from the scene once. Each panel button press flips
 * the colour between Blue and Red, then opens the matching doors, closes the rest and updates each
 * button's animation.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class LaserDoorsManager : MonoBehaviour
    {
        private readonly List<LaserDoor> _redDoors = new();
        private readonly List<LaserDoor> _blueDoors = new();
        private readonly List<LaserDoor> _allDoors = new ();

        private List<LaserDoorsPanelButton> _allSwitches = new();
        
        [SerializeField]
        private DoorType currentDoorState;
        
        [SerializeField]
        private bool openAllGates;

        public DoorType CurrentDoorState
        {
            set => currentDoorState = value;
            get => currentDoorState;
        }
        
        /// <summary>
        /// Animator parameter hash shared by the doors and the panel buttons.
        /// </summary>
        public static readonly int IsOpen = Animator.StringToHash("IsOpen");

        public void Start()
        {
            _allSwitches = FindObjectsOfType<LaserDoorsPanelButton>().ToList();
            
            var allDoors = FindObjectsOfType<LaserDoor>().ToList();
            allDoors.ForEach(door =>
            {
                // Only Red gets its own list; every other DoorType goes in with the blue doors.
                switch (door.DoorType)
                {
                    case DoorType.Red:
                        _redDoors.Add(door);
                        break;
                    default:
                        _blueDoors.Add(door);
                        break;
                }
            });
            
            // Applies the serialized starting colour right away, so doors and buttons agree before
            // any press.
            UpdateButtonsAndDoors();
            LaserDoorsPanelButton.OnLaserDoorPanelButtonInteraction += OnLaserButtonInteraction;
        }

        private void OnDestroy()
        {
            LaserDoorsPanelButton.OnLaserDoorPanelButtonInteraction -= OnLaserButtonInteraction;
        }

        private void OnLaserButtonInteraction()
        {
            // Blue becomes Red and any other value becomes Blue, so successive presses go Red,
            // Blue, Red.
            currentDoorState = currentDoorState == DoorType.Blue ? DoorType.Red : DoorType.Blue;
            UpdateButtonsAndDoors();
        }

        public void UpdateButtonsAndDoors()
        {
            SwitchDoors();
            SwitchButtons();
        }
        
        private void SwitchDoors()
        {
            GetAllDoors().ForEach(door =>
            {
                door.SwitchDoors(currentDoorState);
            });
        }

        private void SwitchButtons()
        {
            _allSwitches.ForEach(button =>
            {
                button.SwitchAnimator(currentDoorState);
            });
        }

        private List<LaserDoor> GetAllDoors()
        {
            // Built on the first call from the red list and then the blue list, and reused
            // afterwards.
            if (_allDoors.Count != 0) return _allDoors;
            
            _allDoors.AddRange(_redDoors);
            _allDoors.AddRange(_blueDoors);

            return _allDoors;
        }
    }
}
