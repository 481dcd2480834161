/*
 * Parents a character to the track's bound Transform whenever timeline time is inside any clip on
 * the track, and unparents it otherwise. The character is found by CharacterId through
 * CharactersPool on first use. When the playable is destroyed, the character is unparented.
 */
using VeldeFen.Highwater.Game.Characters;
using UnityEngine;
using UnityEngine.Playables;

namespace VeldeFen.Highwater.Cinematics.Parent
{
    public class ParentMixerBehaviour : PlayableBehaviour
    {
        public string CharacterId { get; set; }

        private ICharacter character;
        /// <summary>
        /// If the pool returns null, the field stays null and the lookup is tried again on the next
        /// access.
        /// </summary>
        private ICharacter Character => character ?? (character = CharactersPool.GetCharacter(CharacterId));
        
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            var parentTransform = playerData as Transform;
            // No bound Transform means nothing happens, not even unparenting.
            if (parentTransform == null)
                return;

            var clipCount = playable.GetInputCount();
            var time = (float) playable.GetGraph().GetRootPlayable(0).GetTime();

            var isTime = false;
            for (var i = 0; i < clipCount; i++)
            {
                var playerPlayable = (ScriptPlayable<ParentBehaviour>)playable.GetInput(i);
                var parentBehaviour = playerPlayable.GetBehaviour();
                isTime |= time >= parentBehaviour.clip.start && time < parentBehaviour.clip.end;
            }
            // This runs once each frame, so with several clips the character stays parented
            // while the timeline is inside any clip.
            Character?.SetParent(isTime ? parentTransform : null, isTime);
        }

        /// <summary>
        /// Unparents when the graph is torn down, so the character is not left attached after the
        /// timeline ends or is destroyed.
        /// </summary>
        public override void OnPlayableDestroy(Playable playable)
        {
            Character?.SetParent(null, false);
        }
    }
}
