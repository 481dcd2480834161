/*
 * A grid prop that, at the end of each turn, moves every unit that has a free tile beyond it one
 * tile along the fan's facing direction, over the line of tiles from the fan's own node out to
 * range tiles ahead. HasVisibleActivity and OnTurnEnd scan the same line, so the check and the
 * move agree on whether anything happens. A moved unit either drops to a lower tile through its
 * agent's fall animation or slides over level or higher ground in a coroutine. Both paths register
 * with animationWaitingSystem before they start. SetMarkers reads range and orientation, so those
 * must be set, by Setup or by serialization, before SetStartPosition runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.Sound;
using UnityEngine;
using VeldeFen.Library.Utils;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class AttractorFans : TurnProp
    {
        /// <summary>
        /// Particle start lifetime per tile of range: range 3 gives 0.8 * 3 = 2.4 seconds.
        /// </summary>
        private const float PARTICLE_SIZE_PER_FIELD = 0.8f;

        /// <summary>
        /// Number of tiles ahead of the fan that it affects and marks.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private int range;
        /// <summary>
        /// Index into Node.Neighbours for the facing direction; Setup also rotates the prop by 45
        /// degrees per step.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private int orientation;

        [SerializeField]
        private ParticleSystem particle;
        [SerializeField]
        private ParticleSystem puffParticle;
    
        public override void Initialise(Node node)
        {
            base.Initialise(node);
            StartCoroutine(SetupFan());
        }

        /// <summary>
        /// Runs one second after Initialise, then clears the fan's node and scales the particle
        /// lifetime to the range.
        /// </summary>
        private IEnumerator SetupFan()
        {
            yield return new WaitForSeconds(1f);
            Node toNode = currentNode.Neighbours[orientation];
            // Empties the fan's own tile; nodes[0] in the turn scan is this node, so a unit
            // standing there can be moved as well.
            currentNode.SetActiveObject(null);
            var main = particle.main;
            main.startLifetimeMultiplier = PARTICLE_SIZE_PER_FIELD * range;
        }

        public override bool HasVisibleActivity()
        {
            // Index 0 is the fan's node and indices 1 to range are the tiles ahead, giving range +
            // 1 entries; each step reads Neighbours on the previous node, so range nodes must
            // exist in that direction.
            List<Node> nodes = new List<Node>()
            {
                currentNode
            };
            Node next = currentNode.Neighbours[orientation];
            for (int i = 0; i < range; i++)
            {
                nodes.Add(next);
                next = next.Neighbours[orientation];
            }

            //jeżeli NIE jesteś ostatnim nodem I za tobą wolne pole to wciągnij go
            for (int i = range; i >= 0; i--)
            {
                // Stops at the first unit with an empty tile beyond it, scanning from the far end
                // back; OnTurnEnd reaches that same unit with nothing cleared that could change
                // the test, so the two methods agree.
                IActiveObject contains = nodes[i].GetActiveObject();
                Node next2 = nodes[i].Neighbours[orientation];
                if (contains is Unit && next2 != null && next2.GetActiveObject() == null) return true;
            }

            return false;
        }

        public override void OnTurnEnd(Action onActionFinished)
        {
            // Stored on the instance; when units move, this method does not call it itself.
            this.onActionFinished = onActionFinished;

            bool hasToWaitForPull = false;

            List<Node> nodes = new List<Node>()
            {
                currentNode
            };
            Node next = currentNode.Neighbours[orientation];
            for (int i = 0; i < range; i++)
            {
                nodes.Add(next);
                next = next.Neighbours[orientation];
            }

            //jeżeli NIE jesteś ostatnim nodem I za tobą wolne pole to wciągnij go
            for (int i = range; i >= 0; i--)
            {
                // Walking from the far end lets a chain shift together: with units on nodes[1] and
                // nodes[2] and the tile past nodes[2] empty, i = 2 moves first and clears
                // nodes[2], so at i = 1 the tile ahead is already free and that unit follows.
                IActiveObject contains = nodes[i].GetActiveObject();
                Node next2 = nodes[i].Neighbours[orientation];
                // The unit's tile is cleared at once, before its move finishes, which frees it for
                // the next unit nearer the fan; for a slide the destination is filled only when
                // MoveSingleUnit ends.
                if (contains is Unit && next2 != null && next2.GetActiveObject() == null)
                {
                    (contains as Unit).currentNode.SetActiveObject(null);
                    hasToWaitForPull = true;
                    PushCharacters(contains as Unit, nodes[i], next2);
                }
            }

            // With no unit moved the callback fires here; otherwise the sound and puff play while
            // the started moves run.
            if (!hasToWaitForPull) onActionFinished?.Invoke();
            else
            {
                ItemSoundPool.PlaySound("FanBlow", transform);
                puffParticle.Play();
            }
        }

        private void PushCharacters(Unit unit, Node fromNode, Node toNode)
        {
            // A drop to a lower tile level plays a fall; an equal or higher level takes the slide
            // below.
            if (fromNode.tileLevel > toNode.tileLevel)
            {
                int unitOrientation = unit.GetCurrentOrientation();
                int nodeDirection = ActionPullTargetFinderUtils.DirectionTargetNode(fromNode, toNode);
                // The fall counts as frontal when the unit faces the push direction or one of its
                // two neighbours out of eight: for direction 0 that is orientation 7, 0 or 1,
                // since (0 + 7) % 8 = 7.
                bool fallFront = (unitOrientation == nodeDirection || unitOrientation == (nodeDirection + 7) % 8 ||
                                  unitOrientation == (nodeDirection + 1) % 8);
                animationWaitingSystem.Started();
                unit.GetAgent().FallToNode(toNode, fallFront, () =>
                {
                    unit.SetOnNode(toNode, false);
                    // A unit already flagged dead gets the dead reaction clips and finishes at
                    // once; a living one plays a heavy hit reaction, the swimming clips when
                    // Swimming is set, and finishes only after HIT_REACTION completes.
                    if (unit.GetAnimationController().IsFlagSet(AnimatorParameters.IS_DEAD))
                    {
                        unit.GetAnimationController().OverrideAnimation(
                            ItemAnimatorController.Instance.GetAnimation(fallFront
                                ? AnimationClipType.HitReactionHeavyFrontDead
                                : AnimationClipType.HitReactionHeavyBackDead));
                        unit.GetAnimationController().OverrideAnimation(
                            ItemAnimatorController.Instance.GetAnimation(fallFront
                                ? AnimationClipType.HitReactionFrontDead
                                : AnimationClipType.HitReactionBackDead));
                        OnReactionFinished();
                    }
                    else
                    {
                        if (unit.Swimming)
                        {
                            unit.GetAnimationController().OverrideAnimation(
                                ItemAnimatorController.Instance.GetAnimation(fallFront
                                    ? AnimationClipType.HitReactionSwimmingHeavyFront
                                    : AnimationClipType.HitReactionSwimmingHeavyBack));
                        }
                        else
                        {
                            unit.GetAnimationController().OverrideAnimation(
                                ItemAnimatorController.Instance.GetAnimation(fallFront
                                    ? AnimationClipType.HitReactionHeavyFront
                                    : AnimationClipType.HitReactionHeavyBack));
                        }

                        unit.GetAnimationController().HitReaction();
                        unit.CheckIsAnimationFinished(AnimatorParameters.States.HIT_REACTION, OnReactionFinished);
                    }
                });
                    
                // Returns so the fall path does not also start the slide.
                return;
            }
            animationWaitingSystem.Started();
            StartCoroutine(this.MoveSingleUnit(unit, fromNode, toNode, OnReactionFinished));
        }

        private IEnumerator MoveSingleUnit(Unit unit, Node fromNode, Node toNode, Action onFinish)
        {
            // Moves 1.5 world units per second, one step per frame end, so a tile 1 unit away
            // takes about 0.67 seconds.
            while (!GeometryUtils.AreCloseEnough(unit.transform.position, toNode.GridTile.transform.position))
            {
                unit.transform.position =
                    Vector3.MoveTowards(unit.transform.position, toNode.GridTile.transform.position, 1.5f * Time.deltaTime);
                yield return new WaitForEndOfFrame();
            }

            // Node and unit are updated only after arrival, and onFinish runs last.
            toNode.SetActiveObject(unit);
            unit.SetOnNode(toNode, false);
            onFinish?.Invoke();
        }

        public void Setup(int range, int orientation)
        {
            this.range = range;
            this.orientation = orientation;
            // Each orientation step is 45 degrees about Y, so orientation 2 faces 90 degrees.
            this.transform.rotation = Quaternion.Euler(0, orientation * 45, 0);
        }

        public override void SetStartPosition(Node node)
        {
            base.SetStartPosition(node);
            SetMarkers();
        }
        protected virtual void SetMarkers()
        {
            // Marks only the range tiles ahead, not the fan's own node; the buff's second argument
            // is 180 for orientation 2 and 0 for every other.
            List<Node> nodes = new List<Node>();
            Node next = currentNode.Neighbours[orientation];
            for (int i = 0; i < range; i++)
            {
                nodes.Add(next);
                next = next.Neighbours[orientation];
            }
            nodes.ForEach(n => n.GridTile.AddBuff(BuffID.GridMoveFan, orientation == 2 ? 180 : 0));
        }
    }
}
