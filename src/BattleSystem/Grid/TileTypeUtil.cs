/*
 * Maps tile types to movement cost and debug colour. A move costs 1 only when both tiles are
 * Passable; every other pairing costs positive infinity. Types other than Passable and Occupied
 * are coloured magenta.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Grid
{
    public static class TileTypeUtil
    {
        public static float GetTransitionCost(TileType fromTile, TileType toTile)
        {
            return fromTile == TileType.Passable && toTile == TileType.Passable ? 1 : float.PositiveInfinity;
        }

        public static Color GetTileColor(TileType tileType)
        {
            return tileType switch
            {
                TileType.Passable => Color.white,
                TileType.Occupied => Color.black,
                _ => Color.magenta
            };
        }
    }
}
