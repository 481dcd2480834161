using FMODUnity;
using UnityEngine;

namespace VeldeFen.Highwater.Sound
{
    [RequireComponent(typeof(StudioEventEmitter))]
    public class FmodStopOnDisable : MonoBehaviour
    {
        private StudioEventEmitter _studioEventEmitter;

        /// <summary>
        /// RequireComponent ensures the emitter is present when this component is added through the
        /// editor.
        /// </summary>
        private void Awake()
        {
            TryGetComponent<StudioEventEmitter>(out _studioEventEmitter);
        }

        // OnDisable instead of OnApplicationQuit to ensure that scene with this music won't play when we go to main menu 
        private void OnDisable()
        {
            // Disabling fadeout makes the stop immediate, so no tail keeps playing after the
            // object goes away.
            _studioEventEmitter.AllowFadeout = false;
            _studioEventEmitter.Stop();
        }
    }
}
