using System;
using VeldeFen.Highwater.Game.Realtime.Boat;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VeldeFen.Highwater.Game.Realtime
{
    /// <summary>
    /// Sound Controller for the Boat during movement & collision
    /// </summary>
    [RequireComponent(typeof(BoatEngine))]
    public class BoatSoundController : MonoBehaviour
    {
        /// <summary>
        /// Fixed engine volume, applied once in Start.
        /// </summary>
        private const float DRIVING_VOLUME = 0.25f;
        
        /// <summary>
        /// EnginePower at or below this counts as idle and runs the shutdown countdown.
        /// </summary>
        private const float TURN_OFF_ENGINE_MIN = 0.01f;
        /// <summary>
        /// Tolerance for treating turnOffTimer as zero, since TurnOffEngine sets it to exactly 0.
        /// </summary>
        private const float TURN_ON_ENGINE_MIN = 0.001f;

        public EventReference engineRef;
        public EventReference onBumpsRef;
        
        [ParamRef]
        public string shiftEvent;

        [ParamRef]
        public string onOffParameter;

        private EventInstance instance;
        private BoatEngine boatMovement;
        
        [SerializeField]
        private AnimationCurve engineSoundCurve;
        
        [SerializeField]
        private AnimationCurve dropCurve;

        private float turnOffTimer;
        private bool cinematicMovement;

        /// <summary>
        /// Setup the boatmovement before start
        /// </summary>
        private void Awake()
        {
            boatMovement = GetComponent<BoatEngine>();
        }

        /// <summary>
        /// Setup the instance / position / volume / Parameter 
        /// </summary>
        private void Start()
        {
            instance = RuntimeManager.CreateInstance(engineRef);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
            
            instance.setVolume(DRIVING_VOLUME);
            instance.setParameterByName(onOffParameter, 1);
        }

        /// <summary>
        /// Stop and release instance 
        /// </summary>
        private void OnDestroy()
        {
            instance.stop(STOP_MODE.IMMEDIATE);
            instance.release();
        }

        /// <summary>
        /// Sets boat position via FMOD to GameObject/Boat movement 
        /// </summary>
        private void Update()
        {
            if (cinematicMovement)
            {
                return;
            }

            if (Mathf.Abs(boatMovement.EnginePower) <= TURN_OFF_ENGINE_MIN)
            {
                // A negative timer means the engine was running, so idling starts a five-second
                // countdown before shutdown.
                if (turnOffTimer < 0)
                {
                    turnOffTimer = 5;
                }

                // Example: at 60 fps the engine turns off after about 300 idle frames. Starting
                // from the initial 0, it turns off on the first idle frame.
                turnOffTimer -= Time.deltaTime;

                if (turnOffTimer < 0)
                {
                    TurnOffEngine();
                }
            }
            else
            {
                // Only a zero timer (engine off) restarts the engine. A value of -1 or a countdown
                // in progress means it is still running.
                if (Math.Abs(turnOffTimer) < TURN_ON_ENGINE_MIN)
                {
                    TurnOnEngine();
                }

                // -1 marks the engine as running.
                turnOffTimer = -1;
            }

            // Position and gear are pushed every frame, including while idle.
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
            instance.setParameterByName(shiftEvent, GetShiftParameterValue());
        }

        /// <summary>
        /// Gets the GearShift/Parameter for the Boatsound if user presses directional input
        /// </summary>
        /// <returns></returns>
        private float GetShiftParameterValue()
        {
            float power = boatMovement.EnginePower;
            // Turning while moving scales power by dropCurve of the absolute angle ratio.
            // engineSoundCurve output is clamped to 0..1.
            if (boatMovement.GetVelocity() > TURN_ON_ENGINE_MIN)
            {
                power *= dropCurve.Evaluate(Mathf.Abs(boatMovement.GetAngleRatio()));
            }

            return Mathf.Clamp01(engineSoundCurve.Evaluate(power));
        }

        private float GetShiftValue(float power, float velocity, float angle)
        {
            if (velocity > TURN_ON_ENGINE_MIN)
            {
                power *= dropCurve.Evaluate(Mathf.Abs(angle));
            }

            return Mathf.Clamp01(engineSoundCurve.Evaluate(power));
        }

        /// <summary>
        /// Checks if Engine is currently running
        /// </summary>
        /// <returns>True if Engine is currently running</returns>
        public bool IsEngineRunning()
        {
            // A parameter value of 0 means on and 1 means off, so below 0.5 counts as running. A
            // failed read reports not running.
            return instance.getParameterByName(onOffParameter, out var value) == FMOD.RESULT.OK && value < 0.5f;
        }
        
        /// <summary>
        /// Turn the Engine on
        /// </summary>
        public void TurnOnEngine()
        {
            instance.setParameterByName(onOffParameter, 0);
            instance.start();
        }

        /// <summary>
        /// Turn the Engine Off
        /// </summary>
        public void TurnOffEngine()
        {
            instance.setParameterByName(onOffParameter, 1);
            // Zero lets the next throttle input restart the engine.
            turnOffTimer = 0;
        }

        /// <summary>
        /// Sets Mute-Boolean for the boat-sound while individual cinematic is playing 
        /// </summary>
        /// <param name="isSilent">True if not movmement is allowed</param>
        public void SilentMovement(bool isSilent)
        {
            if (isSilent && IsEngineRunning())
            {
                // Hard stop. While cinematicMovement is true, Update returns early and sends no
                // position or gear values.
                instance.stop(STOP_MODE.IMMEDIATE);
            }

            cinematicMovement = isSilent;
        }

        /// <summary>
        /// Event for boat-bump/crash sound
        /// </summary>
        /// <param name="collision"></param>
        private void OnCollisionEnter(Collision collision)
        {
            // Colliders tagged "Dialog" make no bump sound.
            if (collision.collider.tag == "Dialog")
            {
                return;
            }
            // One-shot instance released right after start, so FMOD frees it when playback ends.
            // The local shadows the engine field.
            var instance = RuntimeManager.CreateInstance(onBumpsRef);
            // GetContact(0) requires the collision to report at least one contact.
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(collision.GetContact(0).point));
            instance.start();
            instance.release();
        }
    }
}
