/*
 * Holds a single member, Athletic, separate from the like-named TraitsType member.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public enum Traits
    {
        Athletic
    }
}
