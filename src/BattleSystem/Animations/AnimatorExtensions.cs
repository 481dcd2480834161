/*
 * Coroutine helper that waits until an animator's layer 0 is in one of the given states and has
 * played through once, then invokes the callback.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Animations
{
    public static class AnimatorExtensions
    {
        public static IEnumerator WaitOnStateFinish(this Animator animator, System.Action onFinish, params int[] nameHash)
        {
            // normalizedTime reaches 1 at the end of the first pass; an empty hash list matches no
            // state, so the loop keeps waiting.
            while (!IsAnimatorInState(animator, nameHash) || GetNormalizedTime(animator) < 1)
            {
                yield return new WaitForEndOfFrame();
            }

            // Holds the callback back while time is paused.
            while (Time.timeScale == 0.0f)
            {
                yield return null;
            }

            onFinish?.Invoke();
        }

        static bool IsAnimatorInState(this Animator animator, params int[] nameHash)
        {
            int currentStateNameHash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
            return nameHash.Any(name => currentStateNameHash == name);
        }

        static float GetNormalizedTime(this Animator animator)
        {
            return animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        }
    }
}
