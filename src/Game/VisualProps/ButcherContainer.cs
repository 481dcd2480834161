/*
 * A multi-tile prop whose activation drops a trap door over the given grid nodes. It plays the
 * collapse sound and enables the animator. Half a second later, each unit standing on those nodes
 * is reparented to the trap door, plays a hit reaction, is nudged inside, and is then switched to
 * a half-cover idle. If any unit was caught, a flavour dialog plays with an extra pause. Finally,
 * each unit on the nodes is killed instantly, every node is disabled, and onFinish runs after a
 * last delay.
 */
using System.Collections;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.UI.Dialog;
using UnityEngine;

namespace VeldeFen.Highwater.Game.VisualProps
{
    public class ButcherContainer : MultipleTileVisualProp
    {
        /// <summary>
        /// Seconds waited after the flavour dialog, and again after the kills, before onFinish is
        /// called.
        /// </summary>
        private const float END_ACTION_DELAY = 2f;

        [SerializeField] private Animator animator;
        [SerializeField] private Transform trapDoorTransform;
        [SerializeField] private FlavourDialogResponder flavourDialogResponder;

        public override void Activate(System.Collections.Generic.List<Node> disableNodes, System.Action onFinish)
        {
            StartCoroutine(DropTrapDoor(disableNodes, onFinish));
            ItemSoundPool.PlaySound("ButcherCollapses", transform);
        }

        private IEnumerator DropTrapDoor(System.Collections.Generic.List<Node> disableNodes, System.Action onFinish)
        {
            animator.enabled = true;
            yield return new WaitForSeconds(0.5f);

            // Set inside the lambda below; it decides whether the flavour dialog plays.
            bool hasTrappedButcher = false;
            disableNodes.ForEach(
                n =>
                {
                    if (n.GetActiveObject() is Unit unit)
                    {
                        unit.transform.SetParent(trapDoorTransform);
                        unit.GetAnimationController().HitReaction();
                        hasTrappedButcher = true;
                        StartCoroutine(MoveButcherInContainer(unit.transform));
                    }
                }
            );
            // A second pass over the same nodes applies the half-cover idle override once each
            // trapped unit has had its hit reaction started.
            disableNodes.ForEach(
                n =>
                {
                    if (n.GetActiveObject() is Unit unit)
                    {
                        unit.GetAnimationController()
                            .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.HalfCoverIdle));
                    }
                }
            );
            yield return new WaitForSeconds(1f);

            if (hasTrappedButcher)
            {
                flavourDialogResponder.StartDialogManually();
                yield return new WaitForSeconds(END_ACTION_DELAY);
            }

            // Nodes are disabled whether or not a unit stood on them. KillUnitInstantly takes no
            // callback, so only the fixed delay below separates the kills from onFinish.
            disableNodes.ForEach(
                n =>
                {
                    if (n.GetActiveObject() is Unit unit)
                    {
                        unit.KillUnitInstantly();
                    }

                    n.TileCharacteristics.disabled = true;
                }
            );
            yield return new WaitForSeconds(END_ACTION_DELAY);

            onFinish?.Invoke();
        }

        /// <summary>
        /// Only units whose local x under the trap door is below -2.3 are moved. They slide to x
        /// -2.2 and y -2.12 over 0.1 s, with z unchanged. The final assignment snaps them exactly
        /// there, because the last lerp step usually stops short of t/animTime = 1.
        /// </summary>
        private IEnumerator MoveButcherInContainer(Transform butcherTransform)
        {
            Vector3 startPos = butcherTransform.localPosition;
            if (startPos.x < -2.3f)
            {
                Vector3 endPos = startPos;
                endPos.x = -2.2f;
                endPos.y = -2.12f;
                float animTime = 0.1f;
                float t = 0f;
                while (t < animTime)
                {
                    butcherTransform.localPosition = Vector3.Lerp(startPos, endPos, t / animTime);
                    t += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }

                butcherTransform.localPosition = endPos;
            }
        }
    }
}
