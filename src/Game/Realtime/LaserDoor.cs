/*
 * Keeps one laser door's open/closed state in step with its NavMeshObstacle, its gate animation
 * and an FMOD loop. The initial state comes from whether the obstacle is enabled. After that,
 * LaserDoorsManager drives the door through SwitchDoors, which opens it when its colour matches
 * the active one and closes it otherwise.
 */
using VeldeFen.Highwater.Sound;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.AI;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class LaserDoor : MonoBehaviour
    {
        [SerializeField]
        private DoorType doorType;

        public DoorType DoorType => doorType;
        
        private DoorState _doorState = DoorState.Closed;

        [SerializeField]
        private Animator gateAnimator;
        
        private NavMeshObstacle _doorObstacle;
        private bool _hasObstacle;

        [SerializeField]
        private EventReference eventReference;

        private EventInstance eventInstance;

        [SerializeField]
        private ParamRef fmodParam;

        public void Awake()
        {
            _hasObstacle = TryGetComponent(out _doorObstacle);
            if (!_hasObstacle) return;

            // An enabled obstacle blocks navigation, so it reads as Closed; a door without an
            // obstacle stays at the Closed default and starts no sound.
            _doorState = _doorObstacle.enabled ? DoorState.Closed : DoorState.Open;
            
            if (_doorState == DoorState.Closed)
            {
                StartSound();
            }
        }

        private void OnDestroy()
        {
            eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        public void SwitchDoors(DoorType switchType)
        {
            Debug.Log($"Current door state: {_doorState}");
            
            // If switch door type is presented, open the gates.
            if (doorType == switchType)
            {
                OpenDoor();
            }
            else
            {
                CloseDoor();
            }
            Debug.Log($"New door state: {_doorState}");

            
            SwitchAnimator();
        }

        public void OpenDoor()
        {
            _doorState = DoorState.Open;
            // Disabling the obstacle lets NavMesh agents path through the doorway.
            _doorObstacle.enabled = false;
            KillSound();
        }

        public void CloseDoor()
        {
            _doorState = DoorState.Closed;
            _doorObstacle.enabled = true;
            StartSound();
        }

        private void StartSound()
        { 
            if (eventReference.IsNull)
            {
                return;
            }
            // Stops any earlier instance with a fade before replacing it, so repeated closes don't
            // stack loops.
            eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            eventInstance = SoundManager.Play3DEvent(eventReference, transform);
            eventInstance.setParameterByName(fmodParam.Name, 0);
        }
        
        private void KillSound()
        {
            // Opening keeps the instance and only sets the parameter to 1; the next StartSound
            // stops it.
            eventInstance.setParameterByName(fmodParam.Name, 1);
        }
        
        private void SwitchAnimator()
        {
            gateAnimator.SetBool(LaserDoorsManager.IsOpen, _doorState == DoorState.Open);
        }
    }
}
