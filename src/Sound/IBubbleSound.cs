/*
 * Supplies FMOD event references for statement, question and exclamation bubble sounds.
 */
using FMODUnity;

namespace VeldeFen.Highwater.Sound
{
    public interface IBubbleSound
    {
        EventReference GetStatementSoundEvent();
        EventReference GetQuestionSoundEvent();
        EventReference GetExclamationSoundEvent();
    }
}
