/*
 * A pickup prop: Activate takes the unit standing on the given node, drops that unit's current
 * attack and plays a pickup animation. When the default hit state ends, the unit gets a temporary
 * CanRangeItemAction built from this prop's damage, range and turns. The animation-event handler
 * unsubscribes on the first event it receives and plays the pickup sound only if that event is
 * HitTarget. After the attack is granted, onFinished fires and then OnPickedUp. Setup overwrites
 * the serialized damage, range and turns.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;

using UnityEngine;

using Unit = VeldeFen.Highwater.BattleSystem.Units.Unit;

namespace VeldeFen.Highwater.BattleSystem.Props
{

    public class FireCanPileProp : Prop, IActivate
    {
        #region Public properties

        public System.Action OnPickedUp { get; set; }

        #endregion Public properties

        #region Fields

        [SerializeField] public VisualItem visualItemTemplate;
        [SerializeField] private int damage;
        [SerializeField] private int range;
        [SerializeField] private int turns;
        [SerializeField] public GameObject fireTemplate;

        public const string ACTIVATOR_ID_PILE = "Activate fires pile";

        /// <summary>
        /// Set by each Activate call and read by the later animation callbacks, so it always refers
        /// to the most recent activating unit.
        /// </summary>
        private IUnit unit;

        /// <summary>
        /// Completion callback saved by Activate and invoked once the temporary attack has been
        /// added.
        /// </summary>
        private System.Action onFinished;

        #endregion Fields

        #region IActivate

        public List<string> ActivatorsIdTypes => new List<string> { ACTIVATOR_ID_PILE };

        #endregion IActivate

        #region Public methods

        public Node CurrentNode => currentNode;
        public int Damage => damage;

        public bool CanShareSpace => false;

        public bool ApplyOnActivate => true;

        /// <summary>
        /// The active object on node must be a Unit, because it is used both as IUnit and, through
        /// the cast, as Unit; node2 is not read.
        /// </summary>
        public void Activate(Node node, Node node2, System.Action onFinished)
        {
            this.onFinished = onFinished;

            unit = node.GetActiveObject() as IUnit;

            // The whole pickup sequence runs inside the callback passed here, not directly in
            // Activate.
            unit.RemoveCurrentAttackAction(() =>
            {
                unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupCan));
                unit.GetAnimationController().HitActionDefault();
                // Subscribing before the finish check is what lets the HitTarget event of this
                // same pickup animation reach the handler.
                unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                (unit as Unit).CheckIsAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, AddTempAttack);
            });
        }

        private void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // Unsubscribes on the first event of any kind, so if another event arrives before
            // HitTarget, the sound is never played.
            unit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            if (animationEvent == AnimationEvents.HitTarget)
            {
                ApplyEffectsOnHit();
                ItemSoundPool.PlaySound("PickUpProjectileCan", this.transform);
            }
        }

        private void ApplyEffectsOnHit()
        {
        }

        private void AddTempAttack()
        {
            // Grants the temporary ranged attack using this prop's turns, range and damage, with
            // the throw-can clip and the BurningReel visual.
            unit.AddTemporaryAttackaction(new CanRangeItemAction(true, gameObject, turns, range, "Burning film", damage, unit, 1, new()
            {
                animationClipType = AnimationClipType.ThrowCan,
                visualItemType = BattleItems.Inventory.WeaponItemType.BurningReel
            },
            true));

            // onFinished is raised before OnPickedUp.
            onFinished?.Invoke();
            OnPickedUp?.Invoke();
        }

        /// <summary>
        /// Coroutine that waits two seconds of scaled game time before invoking the given callback.
        /// </summary>
        private IEnumerator FinishDelay(System.Action onFinished)
        {
            yield return new WaitForSeconds(2f);
            onFinished?.Invoke();
        }

        #endregion Public methods

        /// <summary>
        /// Can unit move at this prop?
        /// </summary>
        public bool IsPossibleToMove(Node requiredNode)
        {
            // Always true, so any unit may step onto this prop.
            return true;
        }

        public void Setup(int damage, int range, int turns)
        {
            this.damage = damage;
            this.range = range;
            this.turns = turns;
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            // Reports no affected tiles, so nothing is highlighted for this prop.
            return new List<TilePropsUi>();
        }


    }
}
