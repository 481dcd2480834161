/*
 * A trait exposes whether it is active and an integer value.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public interface ITrait
    {
        bool IsActive { get; }
        int Value { get; }
    }
}
