/*
 * Turns a prop on the grid into a throwable projectile held by a unit. Activate removes the unit's
 * current attack action, plays the pickup animation and both listens for animation events and
 * waits for the default-hit animation state to finish. On HitTarget the prop is parented to the
 * unit's hands and leaves its node. When the animation finishes, AddTempAttack gives the unit a
 * ProjectileRangeAttack carrying this game object and then runs onFinished and OnPickedUp.
 * ResetProp puts the prop back on a node, and the trail and explosion methods drive its particle
 * effects in flight.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using UnityEngine;
using ItemAnimatorController = VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator.ItemAnimatorController;
using AnimationClipType = VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator.AnimationClipType;
using UnitEquipPositions = VeldeFen.Highwater.BattleSystem.Units.UnitEquipPositions;
using AnimationUnitSetup =
    VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator.AnimationUnitSetup;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class ProjectileProp : Prop, IActivate
    {
        /// <summary>
        /// Damage and range are protected so subclasses build their own attacks from them.
        /// </summary>
        [SerializeField] protected int damage;
        [SerializeField]
        protected int range;
        [SerializeField]
        private ParticleSystem trailParticle;
        [SerializeField] 
        private GameObject explosionParticle;

        public Action OnPickedUp { get; set; }
        
        public const string ACTIVATOR_ID_PROJECTILE = "Activate projectile";

        /// <summary>
        /// Caller callback stored by Activate and invoked from AddTempAttack.
        /// </summary>
        protected Action onFinished;
        protected IUnit unit;

        public List<string> ActivatorsIdTypes => new List<string>() { ACTIVATOR_ID_PROJECTILE };
        public Node CurrentNode => currentNode;
        public int Damage => damage;

        public bool CanShareSpace => true;
        
        public bool ApplyOnActivate => true;
        
        public virtual void Activate(Node node, Node node2, Action onFinished)
        {
            this.onFinished = onFinished;
            unit = node.GetActiveObject() as IUnit;
            
            // Two things are set up once the current attack action is gone: an event subscription
            // for the hit frame, and a callback for when the IN_DEFAULT_HIT state ends, which adds
            // the attack.
            unit!.RemoveCurrentAttackAction(() =>
            {
                
                unit.GetAnimationController().OverrideAnimation(
                    ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupCan));
                
                unit.GetAnimationController().HitActionDefault();
                unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;

                (unit as Units.Unit).CheckIsAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, AddTempAttack);

            });
        }
        
        /// <summary>
        /// Unsubscribes on the first event received, whichever it is, so the pickup effects, sound
        /// and glow change happen only if that first event is HitTarget.
        /// </summary>
        protected void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            unit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            if (animationEvent == AnimationEvents.HitTarget)
            {
                ApplyEffectsOnHit();
                    
                PlayPickupSound();
                DisableGlowingEffect();
            }
        }

        /// <summary>
        /// Virtual so subclasses can play their own pickup sound.
        /// </summary>
        protected virtual void PlayPickupSound()
        {
            ItemSoundPool.PlaySound("PickUpProjectile", transform);
        }

        protected virtual void ApplyEffectsOnHit()
        {
            unit.GetAnimationController().OverrideAnimation(
                ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ThrowStoneIdle));

            // Parented under the right hand without keeping world position, then moved in world
            // space to the midpoint of both hands, for example (2,1,0) and (0,1,0) give (1,1,0).
            gameObject.transform.SetParent(
                unit.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand), false);

            var localPos = (unit.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand)
                               .position + unit.GetUnitEquipPositions()
                               .GetEquipPosition(UnitEquipPositions.EquipPosition.LeftHand).position) / 2;
            
            gameObject.transform.position = localPos;


            // The projectile now belongs to the unit, so its node stops referencing it.
            currentNode.ActivePropObject = null;
        }

        protected virtual void AddTempAttack()
        {
            
            // Passes this game object to the attack as the projectile, with the stone-throw clip
            // for the throw animation.
            unit.AddTemporaryAttackaction(new ProjectileRangeAttack( gameObject, range,"Projectile", damage, unit, 1,
                 new AnimationUnitSetup()
                {
                    animationClipType = AnimationClipType.ThrowStoneAttack,
                },
                true, true));
            
            // The activation is reported finished before OnPickedUp listeners run.
            onFinished?.Invoke();
            OnPickedUp?.Invoke();
        }

        public bool IsPossibleToMove(Node requiredNode)
        {
            return true;
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return new List<TilePropsUi>();
        }
      
        public void SetDamageAndRange(int damage, int range)
        {
            this.damage = damage;
            this.range = range;
        }
        
        /// <summary>
        /// Registers the prop as the node's ActivePropObject, the field cleared at pickup, instead
        /// of calling SetActiveObject as the base method does.
        /// </summary>
        public override void ResetProp(Node node)
        {
            SetOnNodePosition(node);
            node.ActivePropObject = this;
        }

        /// <summary>
        /// The particle systems are optional serialized references, so each use is null-guarded.
        /// </summary>
        public void ActivateTrail()
        {
            if (trailParticle != null)
            {
                trailParticle.Play();
            }
        }

        public void ActivateExplosion(Transform target, Transform source)
        {
            if (trailParticle != null)
            {
                trailParticle.Stop();
            }
            
            if (explosionParticle != null)
            {
                // Reparented to the target while keeping its world position, then turned to face
                // the source.
                explosionParticle.transform.SetParent(target, true);
                explosionParticle.SetActive(true);
                explosionParticle.transform.LookAt(source);
            }
        }
    }
}
