/*
 * An attackable prop that pushes a boat made of BoatElementProp pieces one tile along orientation
 * at the end of a turn and reports the outcome through GameFinished: true from the win checks,
 * false after this prop dies. OnTurnEnd chooses between winning, pushing or waiting from the tiles
 * ahead of and beside the boat. PushBoat then plays the push animation, slides this prop over two
 * seconds and moves the elements. TakeDamage sets isTakingDamage, which holds a pending push until
 * the hit reaction ends. Health falling to zero or below leads through SetDead to the loss report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.Sound;
using UnityEngine;
using VeldeFen.Library.Utils;
using UnityEngine.Events;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class BoatPusher : TurnProp, IAttackable
    {
        [SerializeField]
        private List<BoatElementProp> boatElements = new List<BoatElementProp>();
        [SerializeField]
        [HideInInspector]
        private int health = 4;
        [SerializeField]
        [HideInInspector]
        private int initialHelath = 4;
        [SerializeField]
        public int orientation;
        /// <summary>
        /// Can be raised with true more than once, since a finished boat reports the win again on
        /// each later push.
        /// </summary>
        public event Action<bool> GameFinished;
        public UnitAnimationController AnimatorController { get; set; }
        public AnimationEventReceiver animationEventReceiver { get; set; }
        public Unit OwnerUnit { get; set; }
        public Action<ActionEffect> applyEffect { get; set; }

        /// <summary>
        /// Set while a hit reaction plays; PushBoatSmooth waits on it before moving.
        /// </summary>
        private bool isTakingDamage;

        public Node CurrentNode => currentNode;
        public int GetCurrentOrientation() {
            // Returns 6 whatever the orientation field holds.
            return 6;
        }

        /// <summary>
        /// Callback from the latest TakeDamage, run by HitReactingCallback, or directly when there
        /// is no animator.
        /// </summary>
        private Action onReactionFinished;

        public void TakeDamage(int damage, Action onReactionFinished = null, bool isFromBehind = false)
        {
            this.onReactionFinished = onReactionFinished;
            // Damage is subtracted as given: with no animator, health 4 and damage 5 leave -1, the
            // callback runs and SetDead reports a loss.
            health -= damage;
            isTakingDamage = true;
            // The reaction callback runs immediately when there is no animator.
            if (health > 0)
            {
                if (AnimatorController != null)
                {
                    HitReaction();
                }
                else
                {
                    this.onReactionFinished?.Invoke();
                }
            }

            if (health <= 0)
            {
                if (AnimatorController != null)
                {
                    HitReaction();
                }
                else
                {
                    this.onReactionFinished?.Invoke();
                }
                SetDead();
                return;
            }

            // A surviving hit with an animator clears isTakingDamage only after HIT_REACTION has
            // played to its end; without one it is cleared at once.
            if (AnimatorController != null)
            {
                StartCoroutine(WaitTakingDamage());
            }
            else
            {
                isTakingDamage = false;
            }
        }

        private IEnumerator WaitTakingDamage()
        {
            // Waits in two phases: first for the animator to enter HIT_REACTION, then until it
            // leaves that state or its normalized time reaches 1.
            while (!AnimatorController.IsInState(AnimatorParameters.States.HIT_REACTION))
            {
                yield return new WaitForEndOfFrame();
            }

            while (AnimatorController.IsInState(AnimatorParameters.States.HIT_REACTION) &&
                   AnimatorController.GetNormalizedTime() < 1)
            {
                yield return new WaitForEndOfFrame();
            }

            isTakingDamage = false;
        }
        
        /// <summary>
        /// Once set, later pushes only report the win again and return.
        /// </summary>
        private bool isFinished = false;

        public void AddBoatElement(BoatElementProp boatElement)
        {
            boatElements.Add(boatElement);
        }

        public void PushBoat(Action onActionFinished)
        {
            if (animationEventReceiver != null)
            {
                // Turns the animation receiver to -90 degrees about Y before the push starts.
                animationEventReceiver.transform.localEulerAngles = Vector3.up * -90;
            }
            StartCoroutine(PushBoatSmooth(onActionFinished));
        }

        private IEnumerator PushBoatSmooth(Action onActionFinished)
        {
            // Holds the push until any running hit reaction ends.
            while (isTakingDamage)
            {
                yield return null;
            }

            if(isFinished)
            {
                GameFinished?.Invoke(true);
                onActionFinished?.Invoke();
                yield break;
            }

            if (AnimatorController != null)
            {
                HitActionDefault();
            }
            // The push animation gets a one-second head start before this prop begins to slide.
            yield return new WaitForSeconds(1f);
            float animTime =  2f;
            float t = 0;
            Node toNode = currentNode.Neighbours[orientation];

            var instance = SoundManager.Play3DEvent("event:/SFX/Props/Boat Push/Push", transform, null);
            // Lerps from the current node to the next over 2 seconds, so at t = 1 the prop is
            // halfway; the snap after the elements move puts it exactly on the node.
            while (t < animTime)
            {
                Vector3 position = Vector3.Lerp(currentNode.WorldPosition, toNode.WorldPosition, t / animTime);
                transform.position = position;
                yield return new WaitForEndOfFrame();
                t += Time.deltaTime;
            }
            // Sets the sound instance's Stop Push parameter to 1 once the slide ends.
            instance.setParameterByName("Stop Push", 1);

            // Move clears its old tile without checking who holds it now, so an element must move
            // before another enters its tile; the reverse loop gives that order when later entries
            // lie further ahead.
            for (int i = boatElements.Count - 1; i >= 0; i--)
            {
                boatElements[i].Move(orientation);
            }

            // This prop's node changes only after the elements have moved.
            if (toNode != null)
            {
                currentNode.SetActiveObject(null);
                currentNode = toNode;
                currentNode.SetActiveObject(this);
                this.transform.position = currentNode.WorldPosition;
            }

            // A win is reported when two tiles ahead there is no node. A missing tile directly
            // ahead counts as well.
            Node nextNode = toNode.Neighbours[orientation];
            if (nextNode == null || nextNode.Neighbours[orientation] == null)
            {
                isFinished = true;
                GameFinished?.Invoke(true);
            }
            onActionFinished?.Invoke();
            
        }

        public void SetFinished()
        {
            StartCoroutine(FinishGameDelay());
        }

        private IEnumerator FinishGameDelay()
        {
            yield return new WaitForSeconds(1);
            OwnerUnit.transform.SetParent(null, true);
        }

        public void SetHealth(int health)
        {
            this.health = this.initialHelath = health;
        }

        public override int GetHealthPoints()
        {
            return health;
        }

        public override int GetInitialHealthPoints()
        {
            return initialHelath;
        }

        public bool IsDestroyed => health <=0;

        public void SetOrientation(int propOrientation) {
            orientation = propOrientation;
            transform.localEulerAngles = Vector3.up * (propOrientation * 45 + 90);
        }

        public override void OnTurnEnd(Action onActionFinished)
        {
            // Reads indices 1, 2 and 4 and the last one, so at least five elements are needed; the
            // push is blocked when the tile ahead of the last element or of element 2 holds
            // anything.
            bool tileOccupied = boatElements[boatElements.Count - 1].IsTileOccupied(orientation) ||
                                boatElements[2].IsTileOccupied(orientation);


            Node leftInteractionNode = boatElements[1].currentNode;
            // A side counts as water only when its element stands on a sunken tile that is also
            // flooded.
            bool leftWaterSide = leftInteractionNode.tileLevel ==
                                 TileLevel.Sunken && leftInteractionNode.TileCharacteristics.flooded;

            Node rightInteractionNode = boatElements[4].currentNode;
            bool rightWaterSide = rightInteractionNode.tileLevel ==
                                  TileLevel.Sunken && rightInteractionNode.TileCharacteristics.flooded;

            // Clear ahead with water on both sides is a win without moving; clear ahead otherwise
            // pushes; a blocked tile ends the turn with no push.
            if (!tileOccupied && leftWaterSide && rightWaterSide)
            {
                GameFinished?.Invoke(true);
                onActionFinished?.Invoke();
            }
            else if (!tileOccupied)
            {
                PushBoat(onActionFinished);
            }
            else
            {
                onActionFinished?.Invoke();
            }
        }

        public void HitReaction()
        {
            // One specific character id gets a basic hit reaction setting before the shared
            // HitReaction call.
            if (this.OwnerUnit.CharacterId == "Party/Rimbaud")
            {
                this.OwnerUnit.UnitAnimatorBaseController.SetBasicHitReaction(2, false);
            }

            AnimatorController.HitReaction();
            StartCoroutine(HitReactingCallback());
        }

        public IEnumerator HitReactingCallback()
        {
            while (!AnimatorController.IsInState(AnimatorParameters.States.HIT_REACTION))
            {
                yield return new WaitForEndOfFrame();
            }

            while (AnimatorController.IsInState(AnimatorParameters.States.HIT_REACTION) &&
                   AnimatorController.GetNormalizedTime() < 1)
            {
                yield return new WaitForEndOfFrame();
            }

            onReactionFinished?.Invoke();
        }

        public void HitActionDefault()
        {
            AnimatorController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PushBoat));
            // Plays the PushBoat clip through the default hit-action slot.
            AnimatorController.HitActionDefault();
        }

        public void SetDead()
        {
            // With an animator the loss is reported only after the DEAD state plays out; without
            // one it is reported at once.
            if (AnimatorController != null)
            {
                AnimatorController.SetDead();
                StartCoroutine(WaitDead());
            }
            else
            {
                GameFinished?.Invoke(false);
            }
        }

        IEnumerator WaitDead()
        {
            while (!AnimatorController.IsInState(AnimatorParameters.States.DEAD))
            {
                yield return new WaitForEndOfFrame();
            }

            while (AnimatorController.IsInState(AnimatorParameters.States.DEAD) &&
                   AnimatorController.GetNormalizedTime() < 1)
            {
                yield return new WaitForEndOfFrame();
            }
            GameFinished?.Invoke(false);
        }

        public void OnLevelStarted(Action<LevelGoal, int> levelGoalChanged)
        {
            // Reports the level goal as ProtectBoat with 0 as its number.
            levelGoalChanged?.Invoke(LevelGoal.ProtectBoat, 0);
        }
    }
}
