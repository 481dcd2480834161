/*
 * Honey waits for a unit to be placed on its node, then gives that unit a temporary HoneyTrait and
 * destroys itself. Initialise hooks the node's active-object event, and the handler unhooks it
 * when the first unit arrives, so the trait is applied once.
 */
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class Honey : Prop, IActivate
    {
        public System.Action OnPickedUp { get; set; }

        public List<string> ActivatorsIdTypes => new List<string> { };
        public Node CurrentNode => currentNode;
        public int Damage => 0;
        public bool CanShareSpace => true;
        public bool ApplyOnActivate => false;

        public void Activate(Node node, Node node2, Action onFinished)
        {
            
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return new List<TilePropsUi>();
        }

        /// <summary>
        /// Subscribes after base initialisation so the honey reacts whenever an object is set on
        /// this node. Placing a non-unit object leaves the subscription in place.
        /// </summary>
        public override void Initialise(Node node)
        {
            base.Initialise(node);
            node.OnSetActiveObject += OnSetActiceObject;
        }

        public bool IsPossibleToMove(Node requiredNode)
        {
            return false;
        }

        private void OnSetActiceObject(IActiveObject activeObject)
        {
            if (activeObject is IUnit)
            {
                currentNode.OnSetActiveObject -= OnSetActiceObject;
                (activeObject as IUnit).AddTemporaryTrait(new HoneyTrait());
                Destroy(gameObject);
            }
        }
    }
}
