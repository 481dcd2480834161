/*
 * Three story kinds, Main, Ark and Aftermath, numbered from zero.
 */
namespace VeldeFen.Highwater.SaversSystem
{
    public enum StoryType
    {
        Main,
        Ark,
        Aftermath
    }
}
