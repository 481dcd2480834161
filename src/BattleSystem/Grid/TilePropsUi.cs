/*
 * Pairs a node with a flag marking it as the last of an affected-node list.
 */
namespace VeldeFen.Highwater.BattleSystem.Grid
{
    public class TilePropsUi
    {
        public Node Node;
        public bool IsLast;
    }
    
}
