/*
 * Grid overlay contract: visuals for the current player, drawing and clearing paths, marking
 * targets, selection and a path's final node.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using JetBrains.Annotations;
using System.Collections.Generic;

namespace VeldeFen.Highwater.BattleSystem.Grid
{
    public interface IGridUI
    {
        void UpdateVisuals();
        void SetCurrentPlayer(ITBPlayerUIData player);
        void DrawPath(List<Node> path);
        void ClearNodesVisualLines();
        void ClearNodesVisual();
        /// <summary>
        /// The CanBeNull annotation marks null as an accepted node.
        /// </summary>
        void SelectTarget([CanBeNull] Node node);
        void SelectedNode(Node selectedNode);
        void LateUpdate();
        void ClearTargets();
        void MarkFinalNode(List<Node> path);
        void CancelUpdateVisuals();

    }
}
