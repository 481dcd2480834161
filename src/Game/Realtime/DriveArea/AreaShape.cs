namespace VeldeFen.Highwater.Game.Realtime.DriveArea
{
    /// <summary>
    /// Shape of the ground blocked area
    /// </summary>
    public enum AreaShape
    {
        /// <summary>
        /// Appending keeps existing serialized shapes valid.
        /// </summary>
        Circle,
        Square,
    }
}
