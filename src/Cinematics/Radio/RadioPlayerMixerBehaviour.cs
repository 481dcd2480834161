/*
 * Applies radio clips to the bound RadioPlayer on edges rather than every frame. Entering a clip
 * either plays its event or turns the radio off, once per pass. Leaving a play clip that has
 * isTurnOffOnEnd set turns the radio off. isPlaying marks which clips have been entered, so
 * seeking back into a clip triggers it again.
 */
using VeldeFen.Highwater.Sound.Radio;
using UnityEngine;
using UnityEngine.Playables;

namespace VeldeFen.Highwater.Cinematics.Radio
{
    public class RadioPlayerMixerBehaviour : PlayableBehaviour
    {
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            var radioPlayer = playerData as RadioPlayer;
            if (radioPlayer == null)
                return;

            var clipCount = playable.GetInputCount();
            var time = (float) playable.GetGraph().GetRootPlayable(0).GetTime();

            for (var i = 0; i < clipCount; i++)
            {
                var playerPlayable = (ScriptPlayable<RadioPlayerBehaviour>) playable.GetInput(i);
                var radioPlayerBehaviour = playerPlayable.GetBehaviour();
                if (time >= radioPlayerBehaviour.clip.start && time < radioPlayerBehaviour.clip.end)
                {
                    // Acts only on the first frame inside the clip.
                    if (!radioPlayerBehaviour.isPlaying)
                    {
                        radioPlayerBehaviour.isPlaying = true;
                        if(!radioPlayerBehaviour.isTurnOffCommand)
                            radioPlayer.PlayRadioSegment(radioPlayerBehaviour.radioEvent, 0);
                        else
                            radioPlayer.TurnOffRadio();
                    }
                }
                else
                {
                    // Checks isPlaying so that a clip the timeline never entered does not turn the
                    // radio off.
                    if (radioPlayerBehaviour.isPlaying && !radioPlayerBehaviour.isTurnOffCommand && radioPlayerBehaviour.isTurnOffOnEnd)
                    {
                        radioPlayer.TurnOffRadio();
                    }

                    radioPlayerBehaviour.isPlaying = false;
                 }
            }
        }
    }
}
