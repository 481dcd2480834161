/*
 * Moves a unit to the last node of a path by making it jump along an animated parabola. Move
 * records the goal and hands the start and goal nodes to the turn-based agent, whose callback
 * starts StartJump; that coroutine turns the unit, plays the take-off clip and subscribes
 * OnAnimationReceive. The first AnimationStarted event launches the Jump flight coroutine, which
 * ends in FinishJump placing the unit on the goal node; AnimationEnded unsubscribes and restores
 * basic animations. goalNode and jumpStarted carry state between these steps.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Library.Utils;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.Sound;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions
{
    public class JumpAction : IMoveActionItem
    {
        protected readonly UnitTurnBaseAgent turnBaseAgent;
        protected readonly Unit owner;

        private readonly int range;
        private readonly ItemAnimator.AnimationUnitSetup animationSetup;
        protected Node goalNode;
        private Node targetNode;
        private bool jumpStarted;
        public bool IsExecutableOnUnits => false;
        public bool Overtaken { get; set; }

        public JumpAction(
            Unit owner,
            UnitTurnBaseAgent turnBaseAgent,
            int range,
            ItemAnimator.AnimationUnitSetup animationSetup)
        {
            this.owner = owner;
            this.turnBaseAgent = turnBaseAgent;
            this.range = range;
            this.animationSetup = animationSetup;
        }

        public int Range => range;
        public virtual string Name => "Jump";
        public ItemAnimator.AnimationUnitSetup AnimationSetup => animationSetup;

        public GridSearchType GetMovementSearchType()
        {
            return GridSearchType.BasicJump;
        }

        public virtual void Move(List<Node> path, bool somethingInHand = false)
        {
            // Only the final node is used and the intermediate nodes are ignored; the path must
            // hold at least one node or indexing throws.
            goalNode = path[path.Count - 1];
            // The jump itself begins only when the agent calls ReadyToMove back.
            turnBaseAgent.StartSpecialMovement(owner.currentNode, goalNode, ReadyToMove);
        }

        void ReadyToMove()
        {
            owner.StartCoroutine(StartJump());
        }
        IEnumerator StartJump()
        {
            yield return owner.StartCoroutine(turnBaseAgent.RotateUnitToNode(goalNode.WorldPosition, false));
            owner.GetAnimationController()
                .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.JumpUp));
            owner.GetAnimationController().HitActionDefault();
            // The flag is reset before subscribing, so each jump launches its flight exactly once.
            jumpStarted = false;
            owner.GetAnimationEventReceiver().AnimationEvent += OnAnimationReceive;
        }

        protected virtual void OnAnimationReceive(AnimationEvents animationEvent)
        {
            // The jumpStarted guard means repeated AnimationStarted events during one jump start
            // only one flight.
            if (animationEvent == AnimationEvents.AnimationStarted && !jumpStarted)
            {
                jumpStarted = true;
                owner.StartCoroutine(Jump());
                owner.GetAnimationController()
                    .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.JumpIdle));
                
                ShowJumpParticle();
            }
            else if (animationEvent == AnimationEvents.AnimationEnded)
            {
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationReceive;
                // A swimming unit keeps its current animations instead of having the basic set
                // reloaded.
                if (!owner.Swimming)
                {
                    owner.LoadBasicAnimations();
                }
            }
        }

        protected IEnumerator Jump()
        {
            owner.transform.LookAt(goalNode.WorldPosition);
            Vector3 endPos = goalNode.WorldPosition;
            // A flooded sunken goal counts as water: the end point drops 2.5 units below the node,
            // and the landing clip is skipped.
            bool isWaterBelow = goalNode.tileLevel == TileLevel.Sunken && goalNode.TileCharacteristics.flooded;
            if (isWaterBelow)
            {
                endPos -= Vector3.up * 2.5f;
            }
            float jumpDistance = Vector3.Distance(owner.WorldPos(), endPos);
            int oneUnitJump = 10;
            // Flight time is distance divided by 10 units per second, so a 5-unit jump takes 0.5
            // s.
            float animationTime = jumpDistance / oneUnitJump;

            bool activatedLanding = false;
            Vector3 startPos = owner.transform.position;
            float t = 0;
            // The landing clip starts 0.06 s before touchdown; in the 0.5 s example that is after
            // 0.44 s.
            float landTime = animationTime - 0.06f;
            // Animations run at six times speed during the flight and are set back to 1 after the
            // loop.
            owner.GetAnimationController().SetAnimationsSpeed(6f);
            while (t <= animationTime)
            {
                if (!activatedLanding && t > landTime)
                {
                    activatedLanding = true;
                    if (!isWaterBelow)
                    {
                        owner.GetAnimationController()
                            .OverrideAnimation(
                                ItemAnimatorController.Instance.GetAnimation(AnimationClipType.JumpLand));
                        owner.GetAnimationController().HitActionDefault();   
                    }
                }

                // t advances by the fixed step and the loop yields on WaitForFixedUpdate, so the
                // position updates once per physics step; ParabolaLerp receives the elapsed
                // fraction t over flight time, with 2.5 as its arc argument.
                t += Time.fixedDeltaTime;
                
                owner.transform.position = GeometryUtils.ParabolaLerp(startPos, endPos, 2.5f, t /animationTime);
                yield return new WaitForFixedUpdate();
            }
            owner.GetAnimationController().SetAnimationsSpeed(1f);
            yield return owner.StartCoroutine(FinishJump());
        }
        
        protected virtual IEnumerator FinishJump()
        {
            // This repeats the water test from Jump: a dry landing gets the land particle and a
            // 0.3 s pause before the unit is set on the goal node.
            if (goalNode.tileLevel != TileLevel.Sunken || !goalNode.TileCharacteristics.flooded)
            {
                ShowLandParticle(goalNode.GridTile.transform);
                yield return new WaitForSeconds(0.3f);
            }
            // The agent records the unit on its new node only after the flight and any landing
            // pause.
            turnBaseAgent.SetOnNode(goalNode);
            yield return new WaitForEndOfFrame();
        }

        public bool IsMoveExecutableOnPath(List<Node> path)
        {
            // Every path is accepted, since the jump uses only the path's last node.
            return true;
        }

        public bool StopActionOnNode(Unit unit, Node node)
        {
            return false;
        }
        
        public virtual bool IsInCooldown()
        {
            return false;
        }
        
        public virtual int RemaingingCooldown => 0;
        public virtual int Cooldown => 0;

        public virtual void DecreaseCooldown()
        {
            
        }

        public bool ShouldMoveToNextNode()
        {
            return false;
        }

        protected void ShowJumpParticle()
        {
            // The particle is looked up by Name, so overriding Name changes the prefab; if none is
            // found nothing is shown, otherwise it is spawned on the start node's tile with zeroed
            // local position and rotation.
            var particle = ItemAnimator.VisualItemGenerator.Instance.GetParticle(Name);
            if(particle==null)
            {
                return;
            }
            GameObject result = GameObject.Instantiate(particle, owner.currentNode.GridTile.transform);
            result.transform.localPosition = Vector3.zero;
            result.transform.localEulerAngles = Vector3.zero;
        }
        private void ShowLandParticle(Transform parent)
        {
            // The landing particle key is Name followed by "Land", and the particle is parented to
            // the given tile transform.
            var particle = ItemAnimator.VisualItemGenerator.Instance.GetParticle(Name + "Land");
            if (particle == null)
            {
                return;
            }
            GameObject result = GameObject.Instantiate(particle, parent.transform);
            result.transform.localPosition = Vector3.zero;
            result.transform.localEulerAngles = Vector3.zero;
        }
    }
}
