/*
 * A plant that attacks at the end of every turn, biting each unit on a neighbouring node one after
 * another before the turn is reported done. Placement marks every neighbouring tile with a
 * plant-damage buff, and HasVisibleActivity reports whether any neighbour currently holds a unit.
 * Completion goes through the inherited waiting system, which is started once for the whole attack
 * and once per bitten unit.
 */
using System.Collections;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class CarnivorePlantProp : TurnProp
    {
        [SerializeField] private GameObject flyTrapEffect;
        [SerializeField, HideInInspector] private int damage;
        [SerializeField] private Animator animator;

        public override bool HasVisibleActivity()
        {
            foreach (var neighbourNode in currentNode.Neighbours)
            {
                if (neighbourNode?.GetActiveObject() is Unit)
                {
                    return true;
                }
            }
            return false;
        }

        public override void OnTurnEnd(System.Action onActionFinished)
        {
            this.onActionFinished = onActionFinished;
            StartCoroutine(Attack());
        }

        public IEnumerator Attack()
        {
            // This outer Started is paired with the Finished after the loop, keeping the attack
            // open while bites are still playing.
            animationWaitingSystem.Started();
            int attackedUnit = 0;
            for (int i = 0; i < currentNode.Neighbours.Length; i++)
            {
                var neighbourNode = currentNode.Neighbours[i];
                if (neighbourNode == null)
                    continue;

                IActiveObject neighbour = neighbourNode.GetActiveObject();
                if (neighbour is not Unit unit)
                    continue;

                // The jaws turn to face neighbour i: each index is a 45-degree step offset by 180
                // degrees, so index 2 gives 270.
                animator.transform.localEulerAngles = Vector3.up * (180 + i * 45);
                animator.SetTrigger(AnimatorParameters.HIT_ACTION_DEFAULT);
                ItemSoundPool.PlaySound("PlantAttack", transform);
                flyTrapEffect.SetActive(true);
                yield return new WaitForSeconds(1.5f);
                // There is one Started per damaged unit, paired with the OnReactionFinished
                // callback passed to TakeDamage.
                animationWaitingSystem.Started();
                unit.TakeDamage(damage, OnReactionFinished, false);
                attackedUnit++;
                yield return new WaitForSeconds(1.5f);
                flyTrapEffect.SetActive(false);
            }

            if (attackedUnit == 0)
            {
                CheckFinish();
            }
            animationWaitingSystem.Finished();
            CheckFinish();
        }

        public override void SetStartPosition(Node node)
        {
            base.SetStartPosition(node);
            MarkNodes();
        }

        private void MarkNodes()
        {
            for (int i = 0; i < currentNode.Neighbours.Length; i++)
            {
                var neighbourNode = currentNode.Neighbours[i];
                if (neighbourNode != null)
                {
                    // The buff is added with value 0 to every existing neighbour tile, once at
                    // placement.
                    neighbourNode.GridTile.AddBuff(BuffID.GridDamagePlant, 0);
                }
            }
        }

        public void SetDamage(int damage)
        {
            this.damage = damage;
        }
    }
}
