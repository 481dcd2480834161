/*
 * A pile of cans that a unit picks up to gain a temporary throwing attack. Activation clears the
 * unit's current attack action, plays a pickup animation and listens for its hit event to play a
 * sound and stop the glow. Once the hit animation ends, the unit is given a can-throwing action
 * built from this prop's damage and range, and completion is reported.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using UnityEngine;


namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class CanPileProp : Prop, IActivate
    {
        public List<string> ActivatorsIdTypes => new () { ACTIVATOR_ID_PILE };

        public Node CurrentNode => currentNode;

        public System.Action OnPickedUp { get; set; }

        public int Damage => damage;

        public bool CanShareSpace => false;

        public bool ApplyOnActivate => true;

        public const string ACTIVATOR_ID_PILE = "Activate pile";
        [SerializeField] private int damage;
        [SerializeField] private int range;

        private IUnit unit;
        private System.Action onFinished;

        /// <summary>
        /// The second node is ignored, and the first must hold a Unit, because it is cast both to
        /// IUnit and to Unit.
        /// </summary>
        public void Activate(Node node, Node node2, System.Action onFinished)
        {
            this.onFinished = onFinished;
            unit = node.GetActiveObject() as IUnit;
            unit.RemoveCurrentAttackAction(() =>
            {
                unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupCan));
                unit.GetAnimationController().HitActionDefault();
                unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                (unit as Unit).CheckIsAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, AddTempAttack, 0.1f, 0.2f);
            });
        }

        private void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // The handler unsubscribes on the first event of any kind, so if that event is not
            // HitTarget the sound and glow change never happen.
            unit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            if (animationEvent == AnimationEvents.HitTarget)
            {
                ItemSoundPool.PlaySound("PickUpProjectileCan", transform);
                DisableGlowingEffect();
            }
        }

        private void AddTempAttack()
        {
            // The action references this prop's game object and uses whatever damage and range
            // were stored by SetDamageAndRange at this point.
            unit.AddTemporaryAttackaction(new CanRangeItemAction(false, gameObject, 0, range, "Can", damage, unit, 1, new AnimationUnitSetup{animationClipType = AnimationClipType.ThrowCan, visualItemType = WeaponItemType.Can}, true));
            // Completion is reported before OnPickedUp, so the activation's caller hears first.
            onFinished?.Invoke();
            OnPickedUp?.Invoke();
        }

        private IEnumerator FinishDelay(System.Action onFinished)
        {
            yield return new WaitForSeconds(2f);
            onFinished?.Invoke();
        }

        public bool IsPossibleToMove(Node requiredNode)
        {
            return true;
        }

        public void SetDamageAndRange(int damage, int range)
        {
            this.damage = damage;
            this.range = range;
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            // No tiles are highlighted as affected when previewing this activation.
            return new List<TilePropsUi>();
        }
    }
}
