/*
 * Lets an effect report its BuffID, with None (-1) available.
 */
namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public interface IBuffEffect
    { 
        BuffID GetBuffID();
    }
}
