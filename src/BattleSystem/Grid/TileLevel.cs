/*
 * Tile heights -1, 0 and 1. Default, Normal and Flat are aliases of Ground, and Hill is an alias
 * of Elevated.
 */
namespace VeldeFen.Highwater.BattleSystem.Grid
{
    public enum TileLevel
    {
        Sunken = -1,
        Ground = 0,
        Elevated = 1,
        Default = Ground,
        Normal = Ground,
        Flat = Ground,
        Hill = Elevated
    }
}
