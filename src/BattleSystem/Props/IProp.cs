/*
 * Props are initialised with a grid node.
 */
using VeldeFen.Highwater.BattleSystem.Grid;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public interface IProp
    {
        void Initialise(Node node);
    }
}
