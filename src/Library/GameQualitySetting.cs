namespace VeldeFen.Library
{
    /// <summary>
    /// Quality levels in the order of the project's quality settings, so a value equals its level index.
    /// </summary>
    public enum GameQualitySetting
    {
        Low,
        Medium,
        High,
        Ultra,
        Placeholder
    }
}
