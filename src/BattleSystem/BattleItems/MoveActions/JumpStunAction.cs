/*
 * Provides a jump move that, on landing, stuns every attackable occupant of the landing node's
 * eight neighbours and then starts a cooldown. Move records this action with the undo manager
 * before handing the path to JumpAction. When the owner's animation receiver reports
 * AnimationStarted, the inherited Jump coroutine runs, and FinishJump places the unit, plays
 * effects, stuns, and sets the cooldown. The cooldown pair is saved and restored through
 * CreateMemento and SetupFromMemento, and each stun is recorded separately for undo.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AnimationEvents = VeldeFen.Highwater.BattleSystem.Animations.AnimationEvents;
namespace VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions
{
    public class JumpStunAction : JumpAction, IOriginator<IMemento>
    {
        public override string Name => "StunJump";

        /// <summary>
        /// Counts the turns left before the action is usable again, and zero means it is ready.
        /// </summary>
        private int remainingCooldown;
        private int cooldown;

        /// <summary>
        /// Assigned on the first OriginatorId call, which gives the undo system a stable identity
        /// for this instance.
        /// </summary>
        private Guid _originatorId = Guid.Empty;
        public JumpStunAction(Unit owner, UnitTurnBaseAgent turnBaseAgent, int range, int cooldown, AnimationUnitSetup animationSetup) : base(owner, turnBaseAgent, range, animationSetup)
        {
            this.cooldown = cooldown;
        }

        public override void Move(List<Node> path, bool somethingInHand = false)
        {
            // Recording happens before the base move, so undo restores the cooldown state from
            // before this jump.
            UndoManager.Record(this);
            base.Move(path, somethingInHand);
        }


        protected override void OnAnimationReceive(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.AnimationStarted)
            {
                owner.StartCoroutine(Jump());
                ItemSoundPool.PlaySound("PigJump", owner.transform);
                owner.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.JumpIdle));
                ShowJumpParticle();
                // Unsubscribing after the first AnimationStarted stops later start events from
                // launching a second jump coroutine.
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationReceive;
            }

        }

        protected override IEnumerator FinishJump()
        {

            turnBaseAgent.SetOnNode(goalNode, true, false);
            ItemSoundPool.PlaySound("PigLand", owner.transform);
            ShowParticle();

            // Stuns go to the neighbours of goalNode, the node the owner has just been placed on.
            AoeStun(goalNode);



            if (Cooldown > 0)
            {
                // The extra 1 pays for one decrement. For example, Cooldown 2 stores 3, and
                // IsInCooldown stays true until three DecreaseCooldown calls. A zero cooldown
                // leaves remainingCooldown unchanged.
                remainingCooldown = Cooldown + 1;
            }

            // Normal animation speed is restored only after waiting for the end of the frame.
            yield return new WaitForEndOfFrame();

            owner.GetAnimationController().SetAnimationsSpeed(1f);
        }
        private void ShowParticle()
        {
            // The particle is spawned at the owner's current node, and the copy is neither
            // parented nor destroyed here.
            Vector3 pos = owner.currentNode.WorldPosition;
            GameObject particle = VisualItemGenerator.Instance.GetParticle("GroundSlamDamage");
            if (particle != null)
            {
                GameObject go = GameObject.Instantiate(particle);
                go.transform.position = pos;
            }

        }

        private void AoeStun(Node node)
        {
            // Slots 0 to 7 are the eight neighbour entries, and null slots are skipped.
            for (int i = 0; i < 8; i++)
            {
                if (node.Neighbours[i] != null)
                {
                    IAttackable target = node.Neighbours[i].GetActiveObject() as IAttackable;
                    if (target != null)
                    {
                        // Each target gets its own stun effect, recorded before it is applied so
                        // undo can revert it. Units also add a history snapshot first.
                        ActionEffectStun ase = new ActionEffectStun(1);

                        UndoManager.Record(ase);

                        Unit unit = target as Unit;
                        if (unit != null)
                        {
                            unit.AddToHistory();
                        }

                        // The effect is given the neighbour node, not the target object.
                        ase.ApplyToTarget(owner, node.Neighbours[i]);
                    }
                }
            }



        }

        public override int RemaingingCooldown => remainingCooldown;

        public override bool IsInCooldown()
        {
            return remainingCooldown > 0;
        }

        public override int Cooldown
        {
            get
            {
                return cooldown;
            }
        }

        public override void DecreaseCooldown()
        {
            // The clamp keeps extra decrements on a ready action from pushing the count below
            // zero.
            remainingCooldown--;


            if (remainingCooldown < 0)
            {
                remainingCooldown = 0;
            }
        }

        public Guid OriginatorId()
        {
            // Guid.Empty marks an unassigned id, so the first call generates and stores one.
            if (_originatorId == Guid.Empty)
            {
                return _originatorId = Guid.NewGuid();
            }

            return _originatorId;
        }

        public IMemento CreateMemento()
        {
            return new JumpStunActionMemento()
            {
                Cooldown = cooldown,
                RemainingCooldown = remainingCooldown,
            };
        }

        public void SetupFromMemento(IMemento memento)
        {
            JumpStunActionMemento jumpActionMemento = memento as JumpStunActionMemento;

            // A memento of any other type is ignored and leaves the state unchanged.
            if (jumpActionMemento == null)
            {
                return;
            }

            cooldown = jumpActionMemento.Cooldown;
            remainingCooldown = jumpActionMemento.RemainingCooldown;
        }
    }
}
