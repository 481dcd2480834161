// The splash scene: the studio's timeline on a PlayableDirector and the controller that hands over to the main menu.
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using VeldeFen.Highwater.Scenes;

namespace Example.Scenes
{
    public static class Splash
    {
        public const float TimelineSeconds = 3f;

        public static void Build()
        {
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.durationMode = TimelineAsset.DurationMode.FixedLength;
            timeline.fixedDuration = TimelineSeconds;
            var go = Kit.Go("SplashSceneController");
            go.AddComponent<PlayableDirector>().playableAsset = timeline;
            go.AddComponent<SplashSceneController>();
        }
    }
}
