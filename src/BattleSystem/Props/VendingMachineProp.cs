/*
 * Lets a unit pick up this prop and throw it. Activate records the unit on the given node and the
 * finish callback. Once the unit's current attack action is removed, it plays a pickup animation,
 * listens for one animation event, and hands AddTempAttack to the hit-state check. On a HitTarget
 * event the prop moves into the unit's right hand and the idle and walk animations are replaced.
 * AddTempAttack gives the unit a temporary throw attack, frees the node and fires both callbacks,
 * while ResetProp restores the model's starting pose recorded in Start.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props {
	public class VendingMachineProp : Prop, IActivate {
		/// <summary>
		/// Inner model whose local pose Start records and ResetProp restores.
		/// </summary>
		[SerializeField] private Transform vendingMachineTransform;
		/// <summary>
		/// Set in the inspector or by SetDamageAndRange, and passed to the throw attack in
		/// AddTempAttack.
		/// </summary>
		[SerializeField] private int damage;
		[SerializeField] private int range;

		public const string ACTIVATOR_ID_VENDING_MACHINE = "Vending Machine";

		private IUnit unit;
		/// <summary>
		/// Stored by Activate and invoked once the temporary attack has been added.
		/// </summary>
		private Action onFinished;

		public Action OnPickedUp { get; set; }

		private Vector3 startPosition;
		private Vector3 startEulers;

		public List<string> ActivatorsIdTypes {
			get => new List<string> { ACTIVATOR_ID_VENDING_MACHINE };
		}

		public Node CurrentNode => currentNode;
		public int Damage => damage;
		/// <summary>
		/// Returning false makes the Grid path searches treat this prop's node as occupied, unless
		/// a search allows occupied nodes.
		/// </summary>
		public bool CanShareSpace => false;
		public bool ApplyOnActivate => true;

		private void Start() {
			startPosition = vendingMachineTransform.localPosition;
			startEulers = vendingMachineTransform.localEulerAngles;
		}

		public void Activate(Node node, Node node2, Action onFinished) {
			this.onFinished = onFinished;
			// The node must hold a unit, because every later callback uses this field.
			unit = node.GetActiveObject() as IUnit;

			unit.RemoveCurrentAttackAction(delegate {
				unit.GetAnimationController().OverrideAnimation(
					ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PickupVendingMachine));
				
				unit.GetAnimationController().HitActionDefault();
				// The handler unsubscribes on the first event it receives, so only that one event
				// can trigger the pickup effects.
				unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
				
				(unit as Unit).CheckIsAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, AddTempAttack, 0.1f, 0.2f);
			});
		}
		
		private void OnAnimationEventReceived(AnimationEvents animationEvent) {
			unit.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;

			if (animationEvent == AnimationEvents.HitTarget) {
				ApplyEffectsOnHit();
				DisableGlowingEffect();
			}
		}

		private void ApplyEffectsOnHit() {
			// Keeps the world pose while reparenting to the right hand; the zeroed local values
			// then snap the prop onto the hand.
			gameObject.transform.SetParent(unit.GetUnitEquipPositions()
				.GetEquipPosition(UnitEquipPositions.EquipPosition.RightHand), true);
			gameObject.transform.localEulerAngles = Vector3.zero;
			gameObject.transform.localPosition = Vector3.zero;
			
			vendingMachineTransform.localEulerAngles = Vector3.zero;
			vendingMachineTransform.localPosition = Vector3.zero;

			// Uses the visual item's own idle and walk clips when it supplies them, and otherwise
			// falls back to the generic idle and walk clips.
			var visualItemObject = gameObject.GetComponent<VisuaItemObject>();
			var idleAnimation = visualItemObject.GetAnimation(AnimationIndex.EmptyHandsIdle);
			unit.GetAnimationController().OverrideAnimation(idleAnimation != null ? idleAnimation :
			                                                ItemAnimatorController.Instance.GetAnimation(
				                                                AnimationClipType.ClassicIdle));
			var walkAnimation = visualItemObject.GetAnimation(AnimationIndex.EmptyHandsWalk);
			unit.GetAnimationController().OverrideAnimation(walkAnimation != null ? walkAnimation :
			                                                ItemAnimatorController.Instance.GetAnimation(
				                                                AnimationClipType.Walk));
			visualItemObject.SetIgnoreRotation(false);
		}

		private void AddTempAttack() {
			unit.AddTemporaryAttackaction(new VendingMachineRangeAttack(gameObject, range,
				ACTIVATOR_ID_VENDING_MACHINE, damage, unit, 1,
				new AnimationUnitSetup {
					animationClipType = AnimationClipType.ThrowVendingMachine
				}, true, WeaponItemType.None));
			
			// Clearing the node's active object lets path searches enter it again.
			currentNode.SetActiveObject(null);
			
			// onFinished runs before OnPickedUp.
			onFinished?.Invoke();
			OnPickedUp?.Invoke();
		}

		/// <summary>
		/// Returns true only when the node holds a unit carrying the Strong trait. An empty node
		/// gives false.
		/// </summary>
		public bool IsPossibleToMove(Node requiredNode) {
			if (requiredNode.GetActiveObject() == null) {
				return false;
			}

			// A non-unit object on the node gives a null cast here and yields false.
			var activeObject = requiredNode.GetActiveObject() as IUnit;
			if (activeObject == null) {
				return false;
			}

			var strongTrait = activeObject.GetTraitByType<Strong>();
			var isPossibleToMove = strongTrait != null;

			return isPossibleToMove;
		}

		public void SetDamageAndRange(int damage, int range) {
			this.damage = damage;
			this.range = range;
		}

		/// <summary>
		/// Returns a new empty list each call, so the prop reports no affected tiles.
		/// </summary>
		public List<TilePropsUi> GetAffectedNode(IUnit unit) {
			return new List<TilePropsUi>();
		}
		
		public override void ResetProp(Node node) {
			base.ResetProp(node);

			// The base reset runs first, then the model's pose returns to the values captured in
			// Start.
			vendingMachineTransform.localEulerAngles = startEulers;
			vendingMachineTransform.localPosition = startPosition;
		}
	}
}
