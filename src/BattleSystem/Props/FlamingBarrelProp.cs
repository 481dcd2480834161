/*
 * A flaming barrel that a unit can pick up and throw. Awake starts a looping 3D fire sound, and
 * OnDisable fades it out. Activate runs a pickup sequence: on the HitTarget animation event, the
 * barrel is parented to the unit's right hand and the unit's idle and walk clips are overridden.
 * When the default hit state finishes, a FlamingBarrelRangeAttack carrying the barrel's visual is
 * added, the barrel's node is cleared and the callbacks fire. Only Strong units may step onto a
 * large barrel. ExplodeAtNode, SetOnOriginalNode and ResetProp place the explosion or restore the
 * barrel's transforms.
 */
using System;
using System.Collections.Generic;

using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;

using FMOD.Studio;

using UnityEngine;

using Unit = VeldeFen.Highwater.BattleSystem.Units.Unit;
using AnimationClipType = VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator.AnimationClipType;

namespace VeldeFen.Highwater.BattleSystem.Props
{   
    public class FlamingBarrelProp : Prop, IActivate
    {
        #region Public properties

        public System.Action OnPickedUp { get; set; }

        #endregion Public properties

        #region Fields

        [SerializeField] private GameObject explosion;

        [SerializeField] private int damage;

        [SerializeField] private int range;

        [SerializeField] public GameObject fireTemplate;

        /// <summary>
        /// When true, IsPossibleToMove accepts any unit, not only those with the Strong trait.
        /// </summary>
        [SerializeField] private bool isSmallBarrel;

        public const string ACTIVATOR_ID_FLAMING_BARREL = "Flaming Barrel";

        private IUnit unit;

        private System.Action onFinished;

        private Node target;

        /// <summary>
        /// Handle for the looping fire ambience started in Awake, kept so OnDisable can stop it
        /// with a fade-out.
        /// </summary>
        private EventInstance flameInstance;

        private FlamingBarrelRangeAttack flamingBarrelAction;

        /// <summary>
        /// Filled in PutBarrelInHand and passed to the attack in AddTempAttack, so the HitTarget
        /// event is expected to run before the hit state finishes.
        /// </summary>
        private VisuaItemObject visualItemObject;

        #endregion Fields

        #region IActivate

        public List<string> ActivatorsIdTypes => new List<string> { ACTIVATOR_ID_FLAMING_BARREL };

        #endregion IActivate

        #region Public methods

        public Node CurrentNode => currentNode;

        public int Damage => damage;

        public bool CanShareSpace => false;

        public bool ApplyOnActivate => true;

        private void Awake()
        {
            flameInstance = SoundManager.Play3DEvent("event:/SFX/Props/Flaming Barrel/Fire Ambience (Loop)", this.transform);
        }

        public void Activate(Node node, Node node2, System.Action onFinished)
        {
            this.onFinished = onFinished;
            // The active object on node must be a Unit, since it is used both as IUnit and as
            // Unit; node2 is not read.
            unit = node.GetActiveObject() as IUnit;

            unit.RemoveCurrentAttackAction(() =>
            {
                unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupCan));
                unit.GetAnimationController().HitActionDefault();
                // Subscribed before the finish check so that the HitTarget event of this same
                // pickup animation is caught.
                unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                (unit as Unit).CheckIsAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, AddTempAttack);
            });
        }

        private void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // Unsubscribes on the first event of any kind; only a HitTarget event puts the barrel
            // in hand.
            unit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            if (animationEvent == AnimationEvents.HitTarget)
            {
                ApplyEffectsOnHit();
            }
        }

        private void PutBarrelInHand()
        {
            // Passing false for worldPositionStays keeps the current local transform values, which
            // are then zeroed below so the barrel sits exactly on the hand anchor.
            gameObject.transform.SetParent(unit.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand), false);
            // Midpoint between the two hands: right + (left − right) / 2, so hands at x = 0 and x
            // = 0.4 give x = 0.2.
            var pos = unit.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand).position + (unit.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.LeftHand).position - unit.GetUnitEquipPositions().GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand).position) / 2f;

            visualItemObject = gameObject.GetComponent<VisuaItemObject>();

            var animationItemIdle = visualItemObject.GetAnimation(AnimationIndex.EmptyHandsIdle);
            // Uses the item's own empty-hands idle clip if it has one, otherwise falls back to the
            // shared ClassicIdle clip; the walk override below follows the same rule.
            unit.GetAnimationController().OverrideAnimation(animationItemIdle != null ? animationItemIdle : ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ClassicIdle));

            var animationItemWalk = visualItemObject.GetAnimation(AnimationIndex.EmptyHandsWalk);
            unit.GetAnimationController().OverrideAnimation(animationItemWalk != null ? animationItemWalk : ItemAnimatorController.Instance.GetAnimation(AnimationClipType.Walk));

            this.gameObject.transform.localPosition = Vector3.zero;
            this.gameObject.transform.localEulerAngles = Vector3.zero;

            // Fixed local offset and tilt of the model, so the barrel looks held while its root
            // stays on the hand anchor.
            this.model.transform.localPosition = new Vector3(-0.16f, 0.2f, -0.25f);
            this.model.transform.localEulerAngles = new Vector3(-32f, 18.5f, -100f);
            visualItemObject.SetIgnoreRotation(false);
        }

        private void AddTempAttack()
        {
            // The activator ID string doubles as the attack's name, and the action uses the
            // ThrowingBarrel clip.
            flamingBarrelAction = new FlamingBarrelRangeAttack(this.gameObject, range, ACTIVATOR_ID_FLAMING_BARREL, damage, unit, 1, new()
            {
                animationClipType = AnimationClipType.ThrowingBarrel,
            },
            true);
            unit.AddTemporaryAttackaction(flamingBarrelAction);

            // Frees the tile the barrel stood on; the currentNode field still points to it, which
            // SetOnOriginalNode relies on.
            currentNode.SetActiveObject(null);

            flamingBarrelAction.OverrideVisualItemObject(visualItemObject);

            onFinished?.Invoke();
            // Order: the activation completes first, then the glow is turned off, then pickup
            // listeners are told.
            DisableGlowingEffect();
            OnPickedUp?.Invoke();
        }

        private void ApplyEffectsOnHit()
        {
            PutBarrelInHand();
        }

        #endregion Public methods

        /// <summary>
        /// Can unit move at this prop?
        /// </summary>
        public bool IsPossibleToMove(Node requiredNode)
        {
            // An empty tile or a non-unit occupant cannot enter. For example, a unit without
            // Strong is refused by a large barrel but accepted by a small one.
            if (!(requiredNode.GetActiveObject() is IUnit))
            {
                return false;
            }
            return (requiredNode.GetActiveObject() as IUnit).GetTraitByType<Strong>() != null || isSmallBarrel;

        }

        /// <summary>
        /// isSmall defaults to false, so omitting it makes a barrel that only Strong units can
        /// enter.
        /// </summary>
        public void SetupBarrel(int damage, int range, bool isSmall = false)
        {
            this.damage = damage;
            this.range = range;
            isSmallBarrel = isSmall;
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return new List<TilePropsUi>();
        }

        public override BuffID GetBuffID() => BuffID.Fire;

        /// <summary>
        /// Stops the looping fire sound started in Awake, letting it fade out.
        /// </summary>
        private void OnDisable()
        {
            flameInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        /// <summary>
        /// Undoes the in-hand model offset and rotation applied by PutBarrelInHand after the base
        /// reset.
        /// </summary>
        public override void ResetProp(Node node)
        {
            base.ResetProp(node);
            model.transform.localPosition = Vector3.zero;
            model.transform.localEulerAngles = Vector3.zero;
        }

        public void ExplodeAtNode(Node node)
        {
            // With no explosion assigned, the call does nothing.
            if(explosion == null)
            {
                return;
            }
            // The explosion is reparented under the target tile and stays there, centred on it,
            // after being activated.
            explosion.transform.SetParent(node.GridTile.transform);
            explosion.transform.localPosition = Vector3.zero;
            explosion.transform.localEulerAngles = Vector3.zero;
            explosion.gameObject.SetActive(true);
        }

        /// <summary>
        /// Returns the barrel from the unit's hand to its original parent, at the world position of
        /// the node it was picked up from, with model offsets cleared.
        /// </summary>
        public void SetOnOriginalNode()
        {
            var tr = transform;
            tr.parent = originalParent;
            tr.position = currentNode.WorldPosition;
            tr.localEulerAngles = Vector3.zero;
            model.transform.localPosition = Vector3.zero;
            model.transform.localEulerAngles = Vector3.zero;
        }
    }
}
