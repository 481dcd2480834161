/*
 * A multi-tile prop that runs a train over the given grid nodes. Activation enables the animator
 * and hides the tile meshes. Each unit on the nodes is reparented to the train and plays crouch
 * and hit animations. After one second the units switch to a half-cover idle. After three more
 * seconds each unit is killed and returned to its saved parent, and each node is disabled.
 * onFinish runs only after every kill callback has fired.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using UnityEngine;
using Node = VeldeFen.Highwater.BattleSystem.Grid.Node;

namespace VeldeFen.Highwater.Game.VisualProps
{
    public class MovingTrain : MultipleTileVisualProp
    {
        private static readonly WaitForSeconds CHECK_INTERVAL = new WaitForSeconds(.1f);
        [SerializeField] private Animator animator;
        /// <summary>
        /// The parent each unit had before it was attached to the train, restored when that unit is
        /// killed.
        /// </summary>
        private readonly Dictionary<Unit, Transform> originalParents = new Dictionary<Unit, Transform>();

        public override void Activate(List<Node> disableNodes, System.Action onFinish)
        {
            StartCoroutine(MoveTrain(disableNodes, onFinish));
        }

        private IEnumerator MoveTrain(List<Node> disableNodes, System.Action onFinish)
        {
            animator.enabled = true;
            disableNodes.ForEach(
                n =>
                {
                    if (n.GetActiveObject() is Unit unit)
                    {
                        originalParents.Add(unit, unit.transform.parent);
                        unit.transform.SetParent(transform);
                        unit.GetAnimationController().OverrideAnimation(
                            ItemAnimatorController.Instance.GetAnimation(AnimationClipType.IdleToCrouch)
                        );
                        unit.GetAnimationController().HitActionDefault();
                    }

                    n.GridTile.SetMeshEnabled(false);
                }
            );
            ItemSoundPool.PlaySound("TrainMoving", transform);

            yield return new WaitForSeconds(1);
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

            yield return new WaitForSeconds(3);

            // Counts kills whose completion callback has not fired yet. For example, two units
            // take it to 2, and the two callbacks bring it to 1 and then 0, which releases the
            // wait loop.
            int dyingUnitsCount = 0;
            disableNodes.ForEach(
                n =>
                {
                    if (n.GetActiveObject() is Unit unit)
                    {
                        dyingUnitsCount++;
                        unit.KillUnit(false, () => dyingUnitsCount--);
                        // The unit leaves the train right after its kill is started, without
                        // waiting for the callback.
                        unit.transform.SetParent(originalParents[unit]);
                    }

                    n.TileCharacteristics.disabled = true;
                }
            );
            // Polls every 0.1 s using one cached WaitForSeconds shared by all trains.
            while (dyingUnitsCount > 0)
            {
                yield return CHECK_INTERVAL;
            }

            onFinish?.Invoke();
        }
    }
}
