/*
 * The test plays a timeline cinematic in a chapter level and then skips it. The level's extra
 * builder adds a director whose timeline has three tracks: a character-position track that sends
 * the leader instantly to a spot, a parent track that seats the companion on a cart, and a radio
 * track with one event. After docking, the test plays the cinematic and checks the game state, the
 * leader's position, the companion's parent and the radio event's path. It then presses Skip and
 * expects the finished event, a return to the Realtime state and the companion unparented.
 */
using FMOD.Studio;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Cinematics.CharacterPosition;
using VeldeFen.Highwater.Cinematics.Parent;
using VeldeFen.Highwater.Cinematics.Radio;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Inputs;
using Xunit;

namespace VeldeFen.Highwater.Tests.Exploration
{
    public class CinematicJobsTests : EngineTest
    {
        [Fact]
        public void Job15_Cinematic_PlaysTracksAndSkipsToTheEnd()
        {
            NewGame();
            CinematicPlayer cinematic = null;
            Transform spot = null, cart = null;
            // Everything in `extra` runs inside the level's scene build, so the director and its
            // bindings exist before the level's first frames.
            var level = Level.Load(extra: l =>
            {
                var director = Go("Cinematic").AddComponent<PlayableDirector>();
                cinematic = Add<CinematicPlayer>(director.gameObject, "director", director);
                spot = Go("Spot").transform;
                spot.position = new Vector3(-4, 0, 30);
                cart = Go("Cart").transform;
                var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
                var move = timeline.CreateTrack<CharacterPositionTrack>("Leader");
                var goTo = (CharacterPositionClip)move.CreateClip<CharacterPositionClip>().asset;
                goTo.isGoToCommand = goTo.instant = true;
                // The clip's exposed name must match the name given to `SetReferenceValue` on the
                // director. That is how the clip resolves the spot transform at play time.
                goTo.gotToPosition.exposedName = "spot";
                director.SetReferenceValue("spot", spot);
                director.SetGenericBinding(move, l.Leader);
                var ride = timeline.CreateTrack<ParentTrack>("Cart");
                // The parent track names the companion by character id, while its binding below
                // supplies the cart to parent it to.
                ride.characterId = Level.CompanionId;
                ride.CreateClip<ParentClip>();
                director.SetGenericBinding(ride, cart);
                var radio = timeline.CreateTrack<RadioPlayerTrack>("Radio");
                ((RadioPlayerClip)radio.CreateClip<RadioPlayerClip>().asset).radioEvent = "event:/HPR/Cinematic Song";
                director.SetGenericBinding(radio, l.Radio);
                director.playableAsset = timeline;
                var skip = l.Root.AddComponent<CinematicInput>();
                // Skip is wired to the cinematic input by hand. The level builder wires only
                // exploration, UI and map actions.
                l.Actions.FindAction("Skip").performed += skip.Skip;
            });
            level.DockBoat();
            bool finished = false;
            cinematic.OnCinematicFinished += () => finished = true;

            // Skipping is allowed before `Play`, so the Skip press below can end the cinematic.
            cinematic.SetSkipAllowed();
            cinematic.Play();
            EngineLoop.Run(30);

            Assert.Equal(GameState.Cinematic, LevelManager.CurrentGameState);
            Assert.Equal(spot.position, level.Leader.transform.position);
            Assert.Same(cart, level.Companion.transform.parent);
            ((EventInstance)level.Radio.Get("radioInstance")).getDescription(out var song);
            song.getPath(out string path);
            Assert.Equal("event:/HPR/Cinematic Song", path);

            level.Press("Skip");
            // Two frames after Skip, the finished event, the state change and the unparenting are
            // all expected to have happened.
            EngineLoop.Run(2);

            Assert.True(finished);
            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
            Assert.Null(level.Companion.transform.parent);
        }
    }
}
