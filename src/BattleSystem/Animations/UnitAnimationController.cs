/*
 * Wraps one Animator and its AnimatorOverrideController so battle code can swap clips by slot, set
 * animator parameters, and query states on the turn-based layer. The constructor either adopts the
 * given override controller or installs a new one over the animator's current controller, and both
 * OverrideAnimation overloads edit through it. SetTurnBase fades that layer in or out over one
 * second.
 */
using System.Collections;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;

namespace VeldeFen.Highwater.BattleSystem.Animations
{
    public class UnitAnimationController
    {
        /// <summary>
        /// Layer 1 is the turn-based layer: the state and transition queries read it, and
        /// SetTurnBase fades its weight.
        /// </summary>
        private const int TB_LAYER_INDEX = 1;
        readonly AnimatorOverrideController aoc;
        readonly Animator animator;

        public UnitAnimationController(Animator animator, AnimatorOverrideController aoc)
        {
            this.animator = animator;

            // Is not allowed to override RuntimeAnimatorController (done by BossController with enemey animators)
            // This was done due to the change RuntimeAnimatorController to AnimatorOverrideController to prevent
            // manipulation of RuntimeAnimatorController
            if (aoc != null)
            {
                this.aoc = aoc;
            }
            else
            {
                // Wraps the animator's current controller and installs the wrapper so later
                // overrides take effect on this animator.
                this.aoc = new AnimatorOverrideController(animator.runtimeAnimatorController);
                animator.runtimeAnimatorController = this.aoc;
            }
        }

        public void OverrideAnimation(AnimatorOverrideParameters overrideParamter)
        {
            // Copies every override pair into the list, edits the one whose original clip is named
            // after the index, then writes the whole list back; a name with no matching clip
            // changes nothing.
            var overrides = new AnimationClipOverrides(aoc.overridesCount);
            aoc.GetOverrides(overrides);

            Debug.Log(overrideParamter.animationIndex.ToString());

            // Matching compares the enum member's name with the original clip's name, so both must
            // be spelled identically.
            overrides[overrideParamter.animationIndex.ToString()] = overrideParamter.overrideClip;

            aoc.ApplyOverrides(overrides);
        }

        /// <summary>
        /// Uses the same read, edit and apply sequence as the overload above, but takes the clip
        /// and slot directly.
        /// </summary>
        public void OverrideAnimation(AnimationClip clip, AnimationIndex animationIndex)
        {
            var overrides = new AnimationClipOverrides(aoc.overridesCount);
            aoc.GetOverrides(overrides);

            overrides[animationIndex.ToString()] = clip;

            aoc.ApplyOverrides(overrides);
        }

        public float WalkSpeed
        {
            get { return animator.GetFloat(AnimatorParameters.WALK_SPEED); }
            set { animator.SetFloat(AnimatorParameters.WALK_SPEED, value); }
        }

        public float SecondaryBlend
        {
            get { return animator.GetFloat(AnimatorParameters.SECONDARY_BLEND); }
            set { animator.SetFloat(AnimatorParameters.SECONDARY_BLEND, value); }
        }

        public void SetAnimationsSpeed(float speed)
        {
            animator.speed = speed;
        }

        public void SetCrouching(bool isCrouching)
        {
            // Crouch is stored as a float of 1 or 0, and IsCrouchingSet reads it back with a 0.5
            // threshold, so blended values count too.
            animator.SetFloat(AnimatorParameters.IDLE_CROUCH, isCrouching ? 1 : 0);
        }

        public void HitReaction()
        {
            animator.SetTrigger(AnimatorParameters.HIT_REACTION);
        }

        public void HitActionDefault()
        {
            animator.SetTrigger(AnimatorParameters.HIT_ACTION_DEFAULT);
        }

        public void ChangeWeapon()
        {
            animator.SetTrigger(AnimatorParameters.CHANGE_WEAPON);
        }

        public void SetDead()
        {
            animator.SetBool(AnimatorParameters.IS_DEAD, true);
        }

        public void ClearDead()
        {
            animator.SetBool(AnimatorParameters.IS_DEAD, false);
        }

        public void Resurrect()
        {
            animator.SetTrigger(AnimatorParameters.RESURRECTING);
        }

        /// <summary>
        /// Reads any bool parameter by its hash, such as AnimatorParameters.IS_DEAD.
        /// </summary>
        public bool IsFlagSet(int flag)
        {
            return animator.GetBool(flag);
        }

        public void SetIsOnLadder(bool isOnLadder)
        {
            animator.SetBool(AnimatorParameters.IS_ON_LADDER, isOnLadder);
        }

        public void SetHasTransition(bool hasTransition)
        {
            animator.SetBool(AnimatorParameters.HAS_TRANSITION_CLIP, hasTransition);
        }

        public void SetTalking(bool isTalking)
        {
            animator.SetBool(AnimatorParameters.TALKING, isTalking);
        }

        public bool IsInState(params int[] nameHash)
        {
            // Only the turn-based layer is checked, so a state on the base layer never matches.
            int currentStateNameHash = animator.GetCurrentAnimatorStateInfo(TB_LAYER_INDEX).shortNameHash;

            for (int i = 0; i < nameHash.Length; i++)
            {
                if (currentStateNameHash == nameHash[i])
                {
                    return true;
                }
            }

            return false;
        }

        public float GetNormalizedTime()
        {
            return animator.GetCurrentAnimatorStateInfo(TB_LAYER_INDEX).normalizedTime;
        }

        public bool IsInTransition(params int[] nameHash)
        {
            if (!animator.IsInTransition(TB_LAYER_INDEX))
            {
                return false;
            }

            int transitionNameHash = animator.GetAnimatorTransitionInfo(TB_LAYER_INDEX).nameHash;

            for (int i = 0; i < nameHash.Length; i++)
            {
                if (transitionNameHash == nameHash[i])
                {
                    return true;
                }
            }

            return false;
        }

        public IEnumerator SetTurnBase(bool isTB)
        {
            // Fading in is skipped when the layer is already at full weight, but fading out always
            // runs the full second, even from zero.
            if (isTB && animator.GetLayerWeight(TB_LAYER_INDEX) >= 1.0f)
            {
                yield break;
            }

            var startTime = Time.time;
            while (startTime + 1.0f > Time.time)
            {
                // Time.time - startTime runs from 0 to 1 over the second, so the weight goes from
                // 0 to 1 when isTB (for example 0.5 after half a second) and from 1 to 0
                // otherwise.
                animator.SetLayerWeight(TB_LAYER_INDEX, Mathf.Lerp(isTB ? 0 : 1, isTB ? 1 : 0, Time.time - startTime));
                yield return new WaitForFixedUpdate();
            }
            // The loop can end just short of the target, so the final weight is set exactly.
            animator.SetLayerWeight(TB_LAYER_INDEX, isTB ? 1 : 0);
        }

        public void SetTurnBaseInstant()
        {
            // Jumps straight to full turn-based weight without the one-second fade.
            animator.SetLayerWeight(TB_LAYER_INDEX, 1.0f);
        }

        public bool IsCrouchingSet()
        {
            return animator.GetFloat(AnimatorParameters.IDLE_CROUCH) > 0.5f;
        }
    }
}
