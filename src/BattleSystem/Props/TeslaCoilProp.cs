/*
 * Drives an electric coil prop on the battle grid. At each turn end it checks nearby nodes for
 * units, plays the hit or miss animation, and lets that animation's events drive the rest.
 * HitTarget damages the units in range one after another and spreads the shock through connected
 * Sunken tiles, while SwitchLevel detaches the handler and closes the action two seconds later.
 * Each of these paths ends in CheckFinish. Placing the coil marks the affected tiles and restarts
 * a looping idle sound, which is stopped again on destruction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using FMOD.Studio;
using VeldeFen.Highwater.Sound;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class TeslaCoilProp : TurnProp
    {
        private static readonly string TESLA_COIL_IDLE = "event:/SFX/HW Level 8 Environment/Tesla Coil";
        private static readonly string TESLA_COIL_CHARGING = "event:/Combat Sounds/Tesla Coil/Charge";
        private static readonly string TESLA_COIL_HIT = "event:/Combat Sounds/Tesla Coil/Hit";

        [SerializeField] private int nodesCount = 2;
        [SerializeField] private int damage = 3;
        [SerializeField] private int range = 3;

        [SerializeField] private AnimationEventReceiver teslaHitReceiver;
        [SerializeField] private AnimationEventReceiver teslaMissReceiver;
        private EventInstance teslaCoilIdleInstance;

        [SerializeField] private GameObject lightningPrefab;
        /// <summary>
        /// Pause after each unit hit. HitCoroutine resets it to 0.3 seconds and it is halved after
        /// every hit, so later hits come faster.
        /// </summary>
        private float waitTime = 0;
        public override void OnTurnEnd(Action onActionFinished)
        {
            this.onActionFinished = onActionFinished;
            // This scan only chooses which animation to play. Damage is dealt later by
            // HitCoroutine, which scans the nodes again when the animation sends HitTarget.
            var nodesInRange = GetNodeInRange(range, currentNode);
            bool isUnitNearby = false;
            foreach (var node in nodesInRange)
            {
                if (node.GetActiveObject() is IUnit && node.GetActiveObject() != null)
                {
                    isUnitNearby = true;
                    break;
                }
            }
            if (isUnitNearby)
            {
                // The handler stays attached until the animation sends SwitchLevel, which detaches
                // it from both receivers.
                teslaHitReceiver.gameObject.SetActive(true);
                teslaHitReceiver.AnimationEvent += OnAnimationEvent;
            }
            else
            {
                teslaMissReceiver.gameObject.SetActive(true);
                teslaMissReceiver.AnimationEvent += OnAnimationEvent;
            }
            animationWaitingSystem.Started();
            SoundManager.Play3DEvent(TESLA_COIL_CHARGING, transform);

        }

        private void OnAnimationEvent(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                StartCoroutine(HitCoroutine());
            }
            else if(animationEvent == AnimationEvents.SwitchLevel)
            {
                teslaHitReceiver.AnimationEvent -= OnAnimationEvent;
                teslaMissReceiver.AnimationEvent -= OnAnimationEvent;

                StartCoroutine(FinishOnEmptyFields());
            }
        }

        private IEnumerator HitCoroutine()
        {
            List<Node> attackedNodes = new List<Node>();
            int attackedCount = 0;
            List<Node> nodesInRange = GetNodeInRange(this.range, currentNode);
            // With three units in range, the pauses after the hits are 0.3, 0.15 and 0.075
            // seconds. Hits from the water spread continue the same halving sequence.
            waitTime = 0.3f;
            animationWaitingSystem.Started();
            foreach (var node in nodesInRange)
            {
                // Nodes already shocked through the water spread are skipped, so no unit is
                // damaged twice by one hit.
                if (attackedNodes.Contains(node))
                    continue;

                if (node.GetActiveObject() != null && node.GetActiveObject() is IUnit)
                {
                    // This opens one wait per damaged unit and hands OnReactionFinished to that
                    // unit. The outer Started above is closed by the Finished call after the loop.
                    animationWaitingSystem.Started();
                    (node.GetActiveObject() as IUnit).TakeDamage(damage, OnReactionFinished);
                    attackedCount++;
                    StartCoroutine(SetLightning(node));
                    yield return new WaitForSeconds(waitTime);
                    waitTime = waitTime / 2;
                }
                attackedNodes.Add(node);
                // Waiting for the spread before the next node keeps hits in sequence and fills
                // attackedNodes before the loop checks it.
                yield return StartCoroutine(AttackNodeOnWatter(node, attackedNodes));
            }
            animationWaitingSystem.Finished();
            yield return null;
            CheckFinish();
        }

        /// <summary>
        /// Spreads the shock depth first. From a Sunken node it damages that node's unit if it has
        /// not been hit, then recurses into every neighbour not yet hit, and it stops at null or
        /// non-Sunken nodes. The spread is not bounded by range, so a chain of Sunken tiles carries
        /// damage past the coil's reach. A node coming from HitCoroutine is already in
        /// attackedNodes, so only its neighbours are walked.
        /// </summary>
        private IEnumerator AttackNodeOnWatter(Node node, List<Node> attackedNodes)
        {
            if (node == null || node.tileLevel != TileLevel.Sunken)
                yield break;

            if (!attackedNodes.Contains(node))
            {
                if (node.GetActiveObject() != null && node.GetActiveObject() is IUnit)
                {
                    animationWaitingSystem.Started();
                    (node.GetActiveObject() as IUnit).TakeDamage(damage, OnReactionFinished);
                    StartCoroutine(SetLightning(node));
                    yield return new WaitForSeconds(waitTime);
                    waitTime = waitTime / 2;
                }
                attackedNodes.Add(node);
            }

            for (int i = 0; i < node.Neighbours.Length; i++)
            {
                if (node.Neighbours[i] == null)
                    continue;

                if (attackedNodes.Contains(node.Neighbours[i]))
                    continue;

                yield return StartCoroutine(AttackNodeOnWatter(node.Neighbours[i], attackedNodes));
            }
        }

        private IEnumerator SetLightning(Node target)
        {
            // The bolt is parented to the coil and then moved onto the target, and it is removed
            // after 1.3 seconds.
            var go = Instantiate(lightningPrefab);
            go.transform.SetParent(transform, false);
            go.transform.position = target.WorldPosition;
            go.SetActive(true);
            SoundManager.Play3DEvent(TESLA_COIL_HIT, target.GridTile.transform);
            yield return new WaitForSeconds(1.3f);
            Destroy(go.gameObject);
            go.gameObject.SetActive(false);
        }

        private IEnumerator FinishOnEmptyFields()
        {
            yield return new WaitForSeconds(2f);
            animationWaitingSystem.Finished();
            this.teslaHitReceiver.gameObject.SetActive(false);
            this.teslaMissReceiver.gameObject.SetActive(false);
            CheckFinish();
        }

        /// <summary>
        /// range is lowered here and again in the recursive call. With range 3, the direct
        /// neighbours are added and the recursion gets 1, which drops to 0, adds their neighbours
        /// and stops, so nodes up to two steps away are returned. Range 2 also reaches two steps,
        /// and range 1 reaches only the direct neighbours. Distinct removes nodes reached along
        /// several paths.
        /// </summary>
        private List<Node> GetNodeInRange(int range, Node startNode)
        {
            range--;
            List<Node> nodes = new List<Node>();
            for (int i = 0; i < startNode.Neighbours.Length; i++)
            {
                if (startNode.Neighbours[i] != null)
                {
                    nodes.Add(startNode.Neighbours[i]);

                    if (range > 0)
                        nodes.AddRange(GetNodeInRange(range - 1, startNode.Neighbours[i]));
                }
            }

            return nodes.Distinct().ToList();
        }

        /// <summary>
        /// Values set after SetStartPosition leave the tiles marked for the old range in place.
        /// </summary>
        public void Setup(int range, int damage, int nodesCount)
        {
            this.range = range;
            this.damage = damage;
            this.nodesCount = nodesCount;
        }

        public override void SetStartPosition(Node node)
        {
            base.SetStartPosition(node);
            SetMarkers();
            // Any idle loop from an earlier placement is stopped first, so moving the coil does
            // not stack sounds.
            this.teslaCoilIdleInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            this.teslaCoilIdleInstance = SoundManager.Play3DEvent(TESLA_COIL_IDLE, this.transform);
        }
        private void OnDestroy()
        {
            this.teslaCoilIdleInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        protected virtual void SetMarkers()
        {
            // This uses the same GetNodeInRange as the attack, so the marked tiles match the
            // attack area without the water spread.
            GetNodeInRange(range, currentNode).ForEach(n => n.GridTile.AddBuff(BuffID.GridDamageTesla));
        }
    }
}
