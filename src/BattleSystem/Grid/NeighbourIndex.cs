namespace VeldeFen.Highwater.BattleSystem.Grid
{
    /// <summary>
    /// Node.Neighbours indices named as the tiles appear on screen: TOP is the grid's east.
    /// </summary>
    public static class NeighbourIndex
    {
        public const int TOP = Grid.EAST;
        public const int RIGHT = Grid.SOUTH;
        public const int DOWN = Grid.WEST;
        public const int DOWNLEFT = Grid.NORTH_WEST;
    }
}
