/*
 * A log that a unit picks up, which removes the log together with every log linked to it. Activate
 * cancels the unit's current attack, plays a pickup animation and waits for the unit's HitTarget
 * event. That event enables the log's own animator, and the same handler then waits for the log's
 * EndTurn event, after which all linked logs and this one are removed and onFinished runs. Links
 * are set up externally through SetupConnection, SetMain and the ID setters.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class LogProp : TurnProp, IActivate
    {
        public const string ACTIVATOR_LOG = "ACTIVATOR_LOG";
        /// <summary>
        /// A counter shared by all instances. Each constructed log takes the next value as its
        /// default ID.
        /// </summary>
        private static int id;

        public bool IsActivated { get; private set; }
        [SerializeField]
        private GameObject mainObject;
        [SerializeField]
        private GameObject childObject;
        [SerializeField]
        private bool isMain;
        [SerializeField]
        private List<LogProp> connectedProps = new List<LogProp>();
        public System.Action OnPickedUp { get; set; }
        public int ID { get; private set; }
        public bool IsMain => isMain;
        public int ConnectionID { get; private set; }
        public List<string> ActivatorsIdTypes => new List<string> { ACTIVATOR_LOG };
        public Node CurrentNode => currentNode;
        public int Damage => 0;
        public bool CanShareSpace => false;
        public bool ApplyOnActivate => false;

        private IUnit unit;
        private Action onFinished;

        [SerializeField] private Animator animator;
        [SerializeField] private AnimationEventReceiver animationEventReceiver;

        public LogProp()
        {
            ID = ++id;
        }

        public void Activate(Node node, Node node2, Action onFinished)
        {
            unit = node.GetActiveObject() as IUnit;
            this.onFinished = onFinished;

            // The animation starts only in the callback, after the current attack action has been
            // removed.
            unit.RemoveCurrentAttackAction(() =>
            {
                unit.GetAnimationController()
                    .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupCan));
                unit.GetAnimationController().HitActionDefault();
                unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
            });

        }

        private void AnimationFinished()
        {
            // Each linked log removes only itself, so the removal reaches one step along the links
            // and goes no further.
            connectedProps.ForEach((N) => { N.RemoveActivatedProp(); });
            RemoveActivatedProp();
            onFinished?.Invoke();
        }

        /// <summary>
        /// One handler serves two receivers in turn. HitTarget comes from the unit's receiver, and
        /// EndTurn comes from the log's own receiver once its animator runs. Other events are
        /// ignored and keep the subscription active.
        /// </summary>
        private void OnAnimationEventReceived(AnimationEvents obj)
        {
            if (obj == AnimationEvents.HitTarget)
            {
                unit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                animator.enabled = true;
                animationEventReceiver.AnimationEvent += OnAnimationEventReceived;
            }
            else if(obj == AnimationEvents.EndTurn)
            {
                animationEventReceiver.AnimationEvent -= OnAnimationEventReceived;
                AnimationFinished();
            }
        }

        public void RemoveActivatedProp()
        {
            // Unity defers Destroy to the end of the frame, so AnimationFinished can still invoke
            // onFinished after calling this.
            RemoveProp();
            IsActivated = true;
            Destroy(gameObject);
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return new List<TilePropsUi>();
        }

        /// <summary>
        /// Only a log flagged as main reports true here.
        /// </summary>
        public bool IsPossibleToMove(Node requiredNode)
        {
            return isMain;
        }

        public void SetIDExternal(int id)
        {
            ID = id;
        }

        public void SetConnectionIDExternal(int id)
        {
            ConnectionID = id;
        }

        public void SetupConnection(LogProp connectedProp, bool isMain)
        {
            connectedProps.Add(connectedProp);
            this.isMain = isMain;
        }

        public void SetMain()
        {
            isMain = true;
            mainObject.gameObject.SetActive(true);
            childObject.gameObject.SetActive(false);
        }

        public override void OnTurnEnd( Action onActionFinished)
        {
            onActionFinished?.Invoke();
        }
    }
}
