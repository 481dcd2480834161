/*
 * Read-only accessors for a unit's action points, range and movement points.
 */
namespace VeldeFen.Highwater.BattleSystem.Units
{
    public interface IUnitData
    {
        int GetActionPoints();
        int GetRange();
        int GetMovementPoints();
    }
}
