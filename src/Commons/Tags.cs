/*
 * Defines three tag names as const strings that code can share instead of repeating the literals.
 */
using VeldeFen.Highwater.Commons;

namespace VeldeFen.Highwater.Commons
{
    public static class Tags
    {
        public const string PLAYER = "Player";
        public const string WATER = "Water";
        public const string DIALOG = "Dialog";
    }
}
