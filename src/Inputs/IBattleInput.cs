using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.Inputs
{
    /// <summary>
    /// Callers should check IsInputAllowed before forwarding clicks or focus changes.
    /// </summary>
    public interface IBattleInput
    {
        bool IsInputAllowed { get; }
        
        /// <summary>
        /// Called on level click, move on a node
        /// </summary>
        void OnNodeClick(Node node, bool isInCursorMode = false);

        /// <summary>
        /// Called on Unit click
        /// </summary>
        void OnUnitClicked(IUnit unit);

        /// <summary>
        /// Called on empty space click
        /// </summary>
        void OnNothingClicked();

        /// <summary>
        /// Called when focusing a node
        /// </summary>
        void OnFocusNode(Node node);

        /// <summary>
        /// Current node in focus
        /// </summary>
        Node FocusNode { get; }

        /// <summary>
        /// Focus the node of the current unit
        /// </summary>
        void FocusCurrentCharacter();
        /// <summary>
        /// direction picks which way to cycle through targets; its sign decides the order.
        /// </summary>
        void SelectTarget(int direction);
    }
}
