/*
 * Runs a turn-end hazard on the sunken tiles connected to the prop. Each turn it kills units on
 * the currently marked nodes and spawns a tentacle on every marked node. Once all kill callbacks
 * return, it clears the old GridDeath marks, picks a fresh set and marks it. Nodes picked at one
 * turn end are therefore the ones struck at the next. Before the first marking the list is empty
 * and nothing is struck.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class UrsulaProp : TurnProp
    {
        [SerializeField] private Animator tentacleTemplate;
        [SerializeField] private int requiredNodes = 5;
        /// <summary>
        /// Nodes carrying the GridDeath mark; MarkNodes empties and refills it.
        /// </summary>
        private List<Node> selectedNodes = new List<Node>();

        public override void OnTurnEnd(System.Action onActionFinished)
        {
            this.onActionFinished = onActionFinished;
            KillUnits();
        }
        
        private void KillUnits()
        {
            var waitingUnits = 0;
            for (var i = 0; i < selectedNodes.Count; i++)
            {
                var node = selectedNodes[i];
                if (node.GetActiveObject() is Unit unit)
                {
                    waitingUnits++;
                    animationWaitingSystem.Started();
                    unit.KillUnit(false, OnReactionFinished);
                }

                // Tentacles spawn on every marked node, occupied or not, and nothing waits for
                // them.
                StartCoroutine(SetTentacle(node));
            }

            // With no units there is no kill callback to wait for, so finishing is triggered
            // directly.
            if (waitingUnits == 0)
            {
                CheckFinish();
            }
        }

        private void SelectNewFields()
        {
            // Prefers tiles holding units, then sunken neighbours of those, then random connected
            // water tiles until requiredNodes is reached. For example, with 5 required, 2 occupied
            // tiles and 1 sunken neighbour, diff is 2; four random indices are drawn and the first
            // two are added.
            var watterTiles = GetWatterTiles(currentNode, new List<Node>());
            selectedNodes = watterTiles.Where(U =>
                U.GetActiveObject() is Unit).Take(requiredNodes).ToList();
            
            var nodes = new List<Node>();
            var diff = requiredNodes - selectedNodes.Count;
            if (diff > 0)
            {
                foreach (var node in selectedNodes)
                {
                    if (diff == 0) break;
                    for (var i = 0; i < node.Neighbours.Length; i++)
                    {
                        if (diff == 0) break;
                        if (node.Neighbours[i] != null && node.Neighbours[i].tileLevel == TileLevel.Sunken)
                        {
                            nodes.Add(node.Neighbours[i]);
                            diff--;
                        }
                    }
                }

                if (diff > 0)
                {
                    var rndm = GetRandomNodes(diff + selectedNodes.Count, watterTiles.Count);
                    foreach (var i in rndm)
                    {
                        nodes.Add(watterTiles[i]);
                        diff--;
                        if (diff == 0) break;
                    }
                }

                selectedNodes.AddRange(nodes);
            }
        }

        /// <summary>
        /// Draws distinct indices in [0, total) by rejecting repeats. Capping the count at total
        /// ends the loop, and gives an empty list when total is 0.
        /// </summary>
        private List<int> GetRandomNodes(int requiredRandom, int total)
        {
            var nums = new List<int>();
            requiredRandom = Mathf.Min(requiredRandom, total);
            while (requiredRandom > 0)
            {
                var rand = Random.Range(0, total);
                if (nums.Contains(rand)) continue;
                nums.Add(rand);
                requiredRandom -= 1;
            }

            return nums;
        }

        /// <summary>
        /// Depth-first flood fill through Neighbours that collects Sunken tiles into the shared
        /// list. A null or non-sunken start returns the list unchanged.
        /// </summary>
        private List<Node> GetWatterTiles(Node node, List<Node> nodes)
        {
            if (node == null || node.tileLevel != TileLevel.Sunken)
                return nodes;
            if (!nodes.Contains(node))
                nodes.Add(node);

            for (var i = 0; i < node.Neighbours.Length; i++)
            {
                if (node.Neighbours[i] != null && !nodes.Contains(node.Neighbours[i]))
                {
                    GetWatterTiles(node.Neighbours[i], nodes);
                }
            }

            return nodes;
        }
        
        private IEnumerator SetTentacle(Node target)
        {
            var go= Instantiate(tentacleTemplate, target.WorldPosition, Quaternion.identity);
            go.gameObject.SetActive(true);
            go.SetTrigger(AnimatorParameters.HIT_ACTION_DEFAULT);
            // Each tentacle is destroyed 2.9 s after its hit trigger.
            yield return new WaitForSeconds(2.9f);
            Destroy(go.gameObject);
        }

        public void SetTotalNodes(int total)
        {
            requiredNodes = total;
        }

        /// <summary>
        /// Re-marks the nodes before reporting completion, so the next set is already shown when
        /// the turn ends.
        /// </summary>
        protected override void CheckFinish()
        {
            if (animationWaitingSystem.IsFinished)
            {
                MarkNodes();
                onActionFinished?.Invoke();
            }
        }

        private void MarkNodes()
        {
            if (selectedNodes != null)
            {
                selectedNodes.ForEach(n => { n.GridTile.RemoveBuff(BattleItems.BuffID.GridDeath); });
            }

            selectedNodes.Clear();
            SelectNewFields();
            selectedNodes.ForEach(n => { n.GridTile.AddBuff(BattleItems.BuffID.GridDeath); });
        }
    }
}
