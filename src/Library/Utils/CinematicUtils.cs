using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace VeldeFen.Library.Utils
{
    public static class CinematicUtils
    {
        /// <summary>
        /// Binds the object to every output track of the director's timeline named trackName.
        /// </summary>
        public static void BindTimelineObject(PlayableDirector director, GameObject target, string trackName)
        {
            foreach (var track in ((TimelineAsset)director.playableAsset).GetOutputTracks())
            {
                if (track.name == trackName)
                {
                    director.SetGenericBinding(track, target);
                }
            }
        }
    }
}
