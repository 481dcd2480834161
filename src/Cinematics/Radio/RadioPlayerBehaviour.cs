using System;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace VeldeFen.Highwater.Cinematics.Radio
{
    /// <summary>
    /// A Playable behaviour that is played for each PlayerClip at runtime.
    /// </summary>
    [Serializable]
    public class RadioPlayerBehaviour : PlayableBehaviour
    {
        /// <summary>
        /// Turn-off clips mark their span as playing but start no segment.
        /// </summary>
        public bool isTurnOffCommand = false;
        
        public string radioEvent;
        
        /// <summary>
        /// When set, the radio is switched off as playback leaves the clip.
        /// </summary>
        public bool isTurnOffOnEnd = false;

        /// <summary>
        /// Assigned from the clip asset at graph creation and used for start and end times.
        /// </summary>
        [NonSerialized]
        public TimelineClip clip;
        [NonSerialized]
        public bool isPlaying = false;
    }
}
