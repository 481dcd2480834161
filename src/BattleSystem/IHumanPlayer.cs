/*
 * Human player contract for focusing a node and choosing a target by direction.
 */
using VeldeFen.Highwater.BattleSystem.Grid;

namespace VeldeFen.Highwater.BattleSystem
{
  public interface IHumanPlayer
  {
    void FocusNode(Node node);
    Node GetFocusNode { get; }
    void ClearFocus();

    Node SelectTarget(int direction);
  }
  
}
