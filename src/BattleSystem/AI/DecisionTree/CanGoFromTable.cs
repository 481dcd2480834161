/*
 * Takes the positive branch when the unit already stands on an evacuation-zone tile.
 */
namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class CanGoFromTable : DecisionQuery
    {
        public CanGoFromTable()
        {
            Decide = unit => unit.currentNode.TileCharacteristics.isEvacuationZone;
        }
    }
}
