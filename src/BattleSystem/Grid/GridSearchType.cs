/*
 * Grid search modes numbered 0 to 12. Elevated is an alias of SightReachableElevated (7), so both
 * names compare equal.
 */
namespace VeldeFen.Highwater.BattleSystem.Grid
{
    public enum GridSearchType
    {
        BasicWalking,
        Directional,
        SightReachable,
        BasicJump,
        Teleport,
        Push,
        LosVisible,
        SightReachableElevated,
        AllTilesWithCharacters,
        Flying,
        AllCharactersInRangeFromAir,
        AllNodes,
        LosVisibleIncluding,
        Elevated = SightReachableElevated,
    }
}
