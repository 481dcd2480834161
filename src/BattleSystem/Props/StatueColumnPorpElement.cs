/*
 * Implements one tile-sized piece of a statue column, forwarding activation, affected tiles,
 * damage and space sharing to the column it belongs to. When placed, it blocks line of sight
 * unless the column disables its tiles. When the column raises OnDestroy, the piece unblocks sight
 * and may disable its tile. It then clears the node and destroys itself.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;
using UnityEngine.Serialization;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class StatueColumnPorpElement : Prop, IActivate
    {
        [SerializeField] StatueColumnProp statueColumnProp;
        
        public System.Action OnPickedUp { get; set; }

        private List<string> activatorsIdTypes;

        public StatueColumnProp ConnectedStatue => statueColumnProp;

        private int damage;
        private bool canShareSpace;

        void Start()
        {
            // Subscribes to whichever column is assigned at this point, so SetUp must run before
            // Start for the handler to follow a different column.
            statueColumnProp.OnDestroy += DestroyElement;
        }


        void DestroyElement()
        {
            // Unsubscribes first so the column's event no longer points at an object about to be
            // destroyed.
            statueColumnProp.OnDestroy -= DestroyElement;
            currentNode.TileCharacteristics.blockLos = false;
            if (statueColumnProp.ShouldDisableTiles())
            {
                currentNode.TileCharacteristics.disabled = true;
            }
            currentNode.SetActiveObject(null);
            Destroy(gameObject);
        }


        public void SetUp(StatueColumnProp statueColumnProp)
        {
            this.statueColumnProp = statueColumnProp;
        }
        
        public void Activate(Node node, Node node2, System.Action onFinished)
        {
            statueColumnProp.Activate(node, node2, onFinished);
        }

        public bool IsPossibleToMove(Node requiredNode)
        {
            var direction = ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, requiredNode);
            var direction2 = ActionPullTargetFinderUtils.DirectionTargetNode(requiredNode, currentNode);
            // Allows the move only when the direction from the required node to this piece is
            // even, such as 0 or 2; an odd direction such as 1 is refused.
            return direction2 % 2 == 0;
        }

        public List<string> ActivatorsIdTypes => statueColumnProp.ActivatorsIdTypes;
        public Node CurrentNode => currentNode;

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return statueColumnProp.GetAffectedNode(unit);
        }

        public int Damage => statueColumnProp.Damage;


        public bool CanShareSpace => statueColumnProp.CanShareSpace;

        public bool ApplyOnActivate => false;

        public override void SetStartPosition(Node node)
        {
            base.SetStartPosition(node);
            if (!statueColumnProp.ShouldDisableTiles())
            {
                currentNode.TileCharacteristics.blockLos = true;
            }
        }
    }
}
