/*
 * A multi-tile prop activated through the "Kill all" id, which inherits its kill behaviour from
 * MultipleTileProp. This subclass adds the activator id, outline and highlight toggles on the
 * scene's MultipleTileVisualProp, and a preview of the affected tiles.
 */
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.VisualProps;
using VeldeFen.Highwater.Graphics;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    [Serializable]
    public class KillAllUnitsProp : MultipleTileProp
    {
        public const string ACTIVATOR_ID_KILL_ALL_UNITS_TILE = "Kill all";

        protected override List<string> GetActivatorIdTypes()
        {
            return new List<string> { ACTIVATOR_ID_KILL_ALL_UNITS_TILE };
        }

        public void ShowOutline(bool show)
        {
            // Looks up the first MultipleTileVisualProp in the scene on each call. Does nothing if
            // none exists or if it has no InteractableOutline.
            MultipleTileVisualProp visual = FindObjectOfType<MultipleTileVisualProp>();
            if (visual != null && visual.TryGetComponent<InteractableOutline>(out InteractableOutline outline))
            {
                outline.ShowOutline(show);
            }
        }

        public void ShowHighlight(bool show)
        {
            MultipleTileVisualProp visual = FindObjectOfType<MultipleTileVisualProp>();
            if(visual != null && visual.TryGetComponent < InteractableOutline > (out InteractableOutline outline))
            {
                outline.Highlight(show);
            }
        }

        public override List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            // Resolves the configured node names relative to this prop's node, wraps each
            // resulting node in a TilePropsUi and sets IsLast on every one of them.
            List<Node> nodesByName = GridSearches.GetNodesByName(currentNode, nodeNames.ToList());
            List<TilePropsUi> nodes = new List<TilePropsUi>();
            nodesByName.ForEach((Node n) =>
            {
                nodes.Add(new TilePropsUi
                {
                    Node = n
                });
            });
            foreach (TilePropsUi node in nodes)
            {
                node.IsLast = true;
            }

            return nodes;
        }
    }
}
