/*
 * Applies character-position clips to the bound character on every frame. For the clip that covers
 * the current timeline time, a go-to clip acts once on entry: it either snaps the character to the
 * target's position and facing, or starts GoToPosition. A path clip sets the character's position
 * and yaw from the path every frame. When time leaves a go-to clip, the character is stopped.
 */
using Cinemachine;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Library.Utils;
using UnityEngine;
using UnityEngine.Playables;

namespace VeldeFen.Highwater.Cinematics.CharacterPosition
{
    public class CharacterPositionMixerBehaviour : PlayableBehaviour
    {
        private const CinemachinePathBase.PositionUnits DISTANCE_UNIT = CinemachinePathBase.PositionUnits.Distance;
        
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            ICharacter character = playerData as BaseCharacter;
            if (character == null)
                return;

            var clipCount = playable.GetInputCount();
            // Uses the root playable's time, which is timeline time, because it is compared with
            // clip.start and clip.end.
            var time = (float) playable.GetGraph().GetRootPlayable(0).GetTime();

            for (var i = 0; i < clipCount; i++)
            {
                var playerPlayable = (ScriptPlayable<CharacterPositionBehaviour>)playable.GetInput(i);
                var player = playerPlayable.GetBehaviour();
                if (time >= player.clip.start && time < player.clip.end)
                {
                    var localClipTime = (float) (time - player.clip.start);
                    // Example: start 2, duration 4, time 3 gives local time 1 and normalized time
                    // 0.25.
                    var normalizedTime = Mathf.Clamp01((float) (localClipTime / player.clip.duration));

                    if (!player.isPlaying)
                    {
                        player.isPlaying = true;
                        if (player.isGoToCommand)
                        {
                            if (player.instant)
                            {
                                character.SetPosition(player.gotToPosition.position);
                                character.GetTransform().forward = player.gotToPosition.forward;
                            }
                            else
                            {
                                character.GoToPosition(player.gotToPosition.position, player.run);
                            }
                        }
                    }

                    // Returns from ProcessFrame entirely, so any inputs after this one are not
                    // visited this frame.
                    if (player.isGoToCommand)
                        return;

                    // Blends yaw in over easyInDuration seconds; with easyInDuration 2 and local
                    // time 1 the blend is 0.5, and with 0 or less it is applied at once.
                    var rotationLerp = player.easyInDuration > 0 ? Mathf.Clamp01(localClipTime / player.easyInDuration) : 1;
                    

                    var path = player.path;
                    // With the default ease curve, 0.25 gives 0.15625; on a 20-unit path that is
                    // 3.125 units along it.
                    var distance = player.pathMovement.Evaluate(normalizedTime) * path.PathLength;
                    var clampedUnit = path.StandardizeUnit(distance, DISTANCE_UNIT);
                    var position = path.EvaluatePositionAtUnit(clampedUnit, DISTANCE_UNIT);
                    var rotation = path.EvaluateOrientationAtUnit(clampedUnit, DISTANCE_UNIT);

                    var transf = character.GetTransform();
                    transf.position = position;

                    var euler = transf.eulerAngles;
                    // Only yaw follows the path; pitch and roll keep their current values.
                    euler.y = rotation.eulerAngles.y + player.rotation * 180;

                    transf.eulerAngles = GeometryUtils.AngleLerp(transf.eulerAngles, euler, rotationLerp);
                }
                else
                {
                    // Stops the character only when leaving a go-to clip that was entered, so a
                    // walk in progress is cut off at the clip's end.
                    if (player.isPlaying && player.isGoToCommand)
                    {
                        character.Stop();
                    }

                    player.isPlaying = false;
                }
            }
        }
    }
}
