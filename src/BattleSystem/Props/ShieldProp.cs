/*
 * Implements a shield that lies on a tile until a unit picks it up, then rides in that unit's left
 * hand. Activate records an undo memento and plays the pickup animation. The HitTarget event
 * attaches the shield and swaps the idle and walk animations. The end of the hit state reports
 * completion, equips the shield and clears the tile's prop slot. CreateMemento and
 * SetupFromMemento save and restore the parent, local transform, ground flag and glow so a pickup
 * can be undone. Subclasses change placement through SetPositionOnNode and can override the
 * activation steps.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class ShieldProp : Prop, IActivate, IOriginator<IMemento>
    {
        [SerializeField] protected VisuaItemObject visualItemObject;
        [SerializeField] int damage;
        [SerializeField] int reducedDamage;

        protected Action onFinished;
        public const string SHIELD_ALIAS = "Shield";
        public const string SHIELD_DROP_ALIAS = "Drop";

        protected IUnit unit;
        public Action OnPickedUp { get; set; }
        public const string ACTIVATOR_ID_SHIELD = "Activate shield";
        public List<string> ActivatorsIdTypes => new List<string>() {ACTIVATOR_ID_SHIELD};

        /// <summary>
        /// Empty until OriginatorId is first called, then fixed for the object's lifetime.
        /// </summary>
        private Guid _originatorId = Guid.Empty;
        

        public Node CurrentNode => currentNode;

        private Quaternion startRotation;
        public AttackActionType AttackAction { get; set; } = AttackActionType.Push;
        public int Damage => damage;
        
        public int ReducedDamage => reducedDamage;
        public bool CanShareSpace => true;
        public bool ApplyOnActivate => true;
        protected bool isOnGround;
        private Quaternion originalRotation;

        void Start()
        {
            // Lifts the shield 0.2 units above the node's world position; the rotation stored next
            // is reused by DroppedDown.
            if (SetPositionOnNode)
            {
                transform.position = currentNode.WorldPosition + Vector3.up * 0.2f;
            }
            originalRotation = transform.rotation;
        }
        
        public virtual void Activate(Node node, Node node2, Action onFinished)
        {
            // Recording comes first so the memento captures the state before the shield moves.
            UndoManager.Record(this);
            this.onFinished = onFinished;
            // The unit is whatever stands on the activating node; an object that is not an IUnit
            // gives null.
            unit = node.GetActiveObject() as IUnit;
            unit.RemoveCurrentAttackAction(() =>
            {
                unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(BattleItems.ItemAnimator.AnimationClipType.PickupShield));
                unit.GetAnimationController().HitActionDefault();
                // The HitTarget handler attaches the shield, while the check below calls
                // FinishActivation once the default hit state ends. The two paths run
                // independently of each other.
                unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                (unit as Unit).CheckIsAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT,FinishActivation,0.1f,0.2f);
            });
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return new List<TilePropsUi>();
        }

        protected void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // Unsubscribes on the first event, whatever its kind.
            unit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            if (animationEvent == AnimationEvents.HitTarget)
            {
                ApplyEffectsOnHit();
                DisableGlowingEffect();
            }
        }

        protected virtual void FinishActivation()
        {
            // onFinished runs before the unit equips the shield and before the node's prop slot is
            // cleared.
            onFinished?.Invoke();
            unit.EquipProp(this);
            ResetNode();
        }

        protected virtual void ApplyEffectsOnHit()
        {
            // Parenting with worldPositionStays false and then zeroing local position and angles
            // snaps the shield onto the hand anchor.
            gameObject.transform.SetParent(unit.GetUnitEquipPositions()
                .GetEquipPosition(UnitEquipPositions.EquipPosition.LeftHand), false);
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localEulerAngles = Vector3.zero;
            var idle = visualItemObject.GetAnimation(AnimationIndex.EmptyHandsIdle);
            // The item's own animations are used when present; otherwise the shared defaults
            // apply.
            unit.GetAnimationController().OverrideAnimation(idle ?? ItemAnimatorController.Instance.GetAnimation(BattleItems.ItemAnimator.AnimationClipType.ClassicIdle));
            var walk = visualItemObject.GetAnimation(AnimationIndex.EmptyHandsWalk);
            unit.GetAnimationController().OverrideAnimation(walk ?? ItemAnimatorController.Instance.GetAnimation(BattleItems.ItemAnimator.AnimationClipType.Walk));
            
        }

        public void ResetNode()
        {
            // Clears only the node's prop slot, in line with CanShareSpace being true.
            currentNode.ActivePropObject = null;
        }

        /// <summary>
        /// Movement is never blocked by the shield.
        /// </summary>
        public bool IsPossibleToMove(Node requiredNode)
        {
            return true;
        }

        public void SetDamageAndReducedDamage(int damage, int reducedDamage)
        {
            this.damage = damage;
            this.reducedDamage = reducedDamage;
        }

        public VisuaItemObject GetVisualItem()
        {
            return visualItemObject;
        }

        protected void SetOnFinish(Action onFinished)
        {
            this.onFinished = onFinished;
        }

        public void SetOnGround()
        {
            isOnGround = true;
        }

        public override void SetStartPosition(Node node)
        {
            base.SetStartPosition(node);
            if (SetPositionOnNode)
            {
                transform.position = currentNode.WorldPosition + Vector3.up * 0.2f;
            }
        }

        public Guid OriginatorId()
        {
            if (_originatorId != Guid.Empty)
            {
                return _originatorId;    
            }

            // The first call creates a new Guid, and every later call returns that same value.
            _originatorId = Guid.NewGuid();
            return _originatorId;
        }

        public virtual IMemento CreateMemento()
        {
            var memento = new ShieldMemento();
            var shieldTransform = gameObject.transform;
            // The parent is stored alongside local values, so a restore puts the shield back
            // whether it was in a hand or on the ground.
            memento.Parent = shieldTransform.parent;
            memento.Position = shieldTransform.localPosition;
            memento.EulerAngles = shieldTransform.localEulerAngles;
            memento.IsOnGround = isOnGround;
            memento.GlowingEffectActive = glowingEffect.gameObject.activeInHierarchy;
            return memento;
        }

        public virtual void SetupFromMemento(IMemento memento)
        {
            // A memento of any other type is ignored and leaves the shield unchanged.
            if(memento is not ShieldMemento shieldMemento) return;
            var shieldTransform = gameObject.transform;
            // The parent is restored before local position and angles so those values apply
            // relative to it.
            shieldTransform.parent = shieldMemento.Parent;
            shieldTransform.localPosition = shieldMemento.Position;
            shieldTransform.localEulerAngles = shieldMemento.EulerAngles;
            if (shieldMemento.GlowingEffectActive)
            {
                EnableGlowingEffect();
            }
            else
            {
                DisableGlowingEffect();
            }
            isOnGround = shieldMemento.IsOnGround;
        }


        public virtual void DroppedDown()
        {
            // Puts the shield back 0.2 units above currentNode with the rotation captured in
            // Start.
            transform.position = currentNode.WorldPosition + Vector3.up * 0.2f;
            transform.rotation = originalRotation;
        }

        protected virtual bool SetPositionOnNode => true;
    }
}
