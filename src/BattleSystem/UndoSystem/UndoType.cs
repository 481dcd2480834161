/*
 * Kinds of undo record with explicit values from -1 (ActionJumpStun) to 12 (CarProp); 9 is
 * unassigned.
 */
namespace VeldeFen.Highwater.BattleSystem.UndoSystem
{
    public enum UndoType
    {
        ActionJumpStun = -1,
        Unit = 0,
        UnitTurnBaseAgent = 1,
        Node = 2,
        Tile = 3,
        IgnoreDamage = 4,
        ActionEffectSetOnFire = 5,
        BattleManager = 6,
        HealthBar =7,
        ActionEffectStun = 8,
        Player = 10,
        Shield = 11,
        CarProp = 12
    }
}
