/*
 * Tile occupancy states; Free, Ground and Normal are aliases of Passable (0).
 */
namespace VeldeFen.Highwater.BattleSystem.Grid
{
    public enum TileType
    {
        Passable = 0,
        Occupied = 1,
        Disabled = 2,
        Free = Passable,
        Ground = Passable,
        Normal = Passable
    }
}
