/*
 * Holds only None (0), which is also its default value.
 */
namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public enum MiscellaneousActionType
    {
        None,
    }

}
