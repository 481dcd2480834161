/*
 * Three quest area kinds: default, ground and water.
 */
namespace VeldeFen.Highwater.Game.Realtime
{
    public enum QuestArea
    {
        Default,
        Ground,
        Water
    }
}
