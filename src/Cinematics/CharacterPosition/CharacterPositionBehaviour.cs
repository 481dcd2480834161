/*
 * Runtime copy of one character-position clip's settings. The mixer reads these settings each
 * frame, and it flips isPlaying so that entry actions run once per pass through the clip.
 */
using System;
using Cinemachine;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Library.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace VeldeFen.Highwater.Cinematics.CharacterPosition
{
    /// <summary>
    /// A Playable behaviour that is played for each PlayerClip at runtime.
    /// </summary>
    [Serializable]
    public class CharacterPositionBehaviour : PlayableBehaviour
    {
        [HideInInspector]public CustomPath path;
        [HideInInspector]public AnimationCurve pathMovement;
        [HideInInspector]public float easyInDuration;
        /// <summary>
        /// The mixer multiplies this by 180, so -1..1 becomes an extra yaw of -180..180 degrees on
        /// top of the path heading.
        /// </summary>
        [Range(-1, 1)]public float rotation;
        [HideInInspector]public bool isGoToCommand;
        [HideInInspector]public Transform gotToPosition;
        [HideInInspector]public bool instant;
        [HideInInspector]public bool run;

        [NonSerialized]
        public TimelineClip clip;
        [NonSerialized]
        public bool isPlaying = false;
    }
}
