/*
 * Selects the social platform target: Debug (0) or Steam (1).
 */
namespace VeldeFen.Highwater.Social.Platforms
{
    public enum SocialPlatformTarget
    {
        Debug,
        Steam
    }
}
