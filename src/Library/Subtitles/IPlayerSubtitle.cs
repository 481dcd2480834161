namespace VeldeFen.Library.Subtitles
{
    /// <summary>
    /// Something playing that subtitles follow.
    /// </summary>
    public interface IPlayerSubtitle
    {
        /// <summary>
        /// Seconds since the start of the playback.
        /// </summary>
        float PlayingTime { get; }

        bool IsPlaying { get; }
    }
}
