/*
 * A stationary cloud prop. On placement it attaches an ActionEffectStinkCloud to its node, applies
 * it right away, and strips action points from any unit without StinkImmunity that reaches the
 * node. Explode floods through neighbouring nodes that also hold StinkCloud props, damaging each
 * unit on them once and marking each cloud's effect exploded. Activate does nothing and
 * IsPossibleToMove is always false, so the cloud cannot be pushed or triggered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class StinkCloud : Prop, IActivate
    {
        [SerializeField] int duration;
        /// <summary>
        /// Damage each unit takes from one Explode.
        /// </summary>
        const int FIXED_DAMAGE = 4;

        public Action OnPickedUp { get; set; }
        public int Duration => duration;
        public bool CanShareSpace => true;

        public bool ApplyOnActivate => false;

        public List<string> ActivatorsIdTypes => new();

        public Node CurrentNode => currentNode;

        public int Damage => 0;

        ActionEffectStinkCloud _stinkCloudEffect;
        public ActionEffectStinkCloud StinkCloudEffect => _stinkCloudEffect;

        public void Setup(int duration)
        {
            this.duration = duration;
        }

        /// <summary>
        /// Registers the cloud as the node's prop object and subscribes to arrivals. OnDestroy
        /// undoes the buff and the subscription through currentNode, so it must be set here first.
        /// </summary>
        public override void SetStartPosition(Node node)
        {
            currentNode = node;
            node.ActivePropObject = this;
            originalParent = transform.parent;

            _stinkCloudEffect = new ActionEffectStinkCloud(duration, this.gameObject);
            node.AddAttackActionEffect(_stinkCloudEffect);

            ApplyEffect(null, node, _stinkCloudEffect);

            currentNode.OnUnitReachedNode += UnitReachedNode;
            currentNode.GridTile.AddBuff(BuffID.GridStunStink, 0f);
        }

        private void UnitReachedNode(Unit unit)
        {
            var immunity = unit.GetTraitByType<StinkImmunity>();
            if (immunity != null)
            {
                return;
            }

            unit.RemoveActionPoints();
        }

        private void OnDestroy()
        {
            currentNode.GridTile.RemoveBuff(BuffID.GridStunStink);
            currentNode.OnUnitReachedNode -= UnitReachedNode;
        }

        public void Explode()
        {
            ExplodeConnectedStinkNodes(currentNode, new List<Node>())
                .Where(an => an.ActivePropObject is StinkCloud)
                .Select(an => an.ActivePropObject as StinkCloud)
                .ToList().ForEach(c => c.StinkCloudEffect?.SetExploded());
        }

        /// <summary>
        /// Depth-first flood fill that stops at null nodes and nodes without a StinkCloud.
        /// attackedNodes is both the visited set and the result. Example: clouds on A, B and C in a
        /// row with a unit on B; starting from A reaches B and C, and the unit takes 4 damage once.
        /// </summary>
        private List<Node> ExplodeConnectedStinkNodes(Node node, List<Node> attackedNodes)
        {
            if (node == null || node.ActivePropObject is not StinkCloud)
                return attackedNodes;

            if (!attackedNodes.Contains(node))
            {
                var hurtable = node.GetActiveObject() as IUnit;
                hurtable?.TakeDamage(FIXED_DAMAGE, null, false);
                attackedNodes.Add(node);
            }

            for (int i = 0; i < node.Neighbours.Length; i++)
            {
                if (node.Neighbours[i] != null && !attackedNodes.Contains(node.Neighbours[i]))
                {
                    ExplodeConnectedStinkNodes(node.Neighbours[i], attackedNodes);
                }
            }

            return attackedNodes;
        }

        public void Activate(Node node, Node node2, Action onFinished)
        {
        }

        public bool IsPossibleToMove(Node requiredNode)
        {
            return false;
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return new List<TilePropsUi>();
        }
    }
}
