/*
 * Fills a unit's shared animation slots through a UnitAnimationController. Each setter takes its
 * clip from an optional per-unit UnitAnimationOverride when that field is set, and otherwise takes
 * the default for a clip type from the ItemAnimatorController singleton. Setup must run before any
 * setter, because it stores the controller that all of them use. It then applies the idle, walk,
 * death, crouch and resurrect clips. The water and hit-reaction setters are left to callers, and
 * two getters return jump clips without applying them.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using UnityEngine;


namespace VeldeFen.Highwater.BattleSystem.Animations
{
	//Basic controller for animations which are shared between player and enemies
	public class UnitAnimatorBaseController : MonoBehaviour
	{
		[SerializeField] private UnitAnimationOverride unitAnimationOverride;
		private UnitAnimationController unitAnimationController;
		
		/// <summary>
		/// Set only in Awake, so a setter that runs before Awake sees false and uses the defaults.
		/// </summary>
		private bool hasOverride;

		private void Awake()
		{
			hasOverride = unitAnimationOverride != null;
		}
		public void Setup(UnitAnimationController unitAnimationController)
		{
			this.unitAnimationController = unitAnimationController;

			SetBasicIdle();
			SetBasicWalk();
			SetBasicDeath(1);
			SetBasicCrouch();
			SetBasicResurrect();
		}

		#region --- SET SPECIFIC BASICS ---
		public void SetBasicIdle()
		{
			if (hasOverride && unitAnimationOverride.Idle != null)
			{
				// Override clips go into a named AnimationIndex slot, while the default branch
				// passes the whole entry returned by GetAnimation.
				unitAnimationController.OverrideAnimation(unitAnimationOverride.Idle, AnimationIndex.EmptyHandsIdle);
				return;
			}
			
			unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ClassicIdle));
		}

		public void SetBasicCrouch()
		{
			// The crouch idle and the crouch transitions are checked separately, so a partial
			// override mixes custom and default clips.
			if (hasOverride && unitAnimationOverride.IdleCrouch != null)
			{
				unitAnimationController.OverrideAnimation(unitAnimationOverride.IdleCrouch, AnimationIndex.IdleCrouchState);
			}
			else
			{
				unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.IdleCrouch));
			}

			if (hasOverride && unitAnimationOverride.IdleToCrouch != null)
			{
				// The one IdleToCrouch override clip fills both transition slots, into and out of
				// the crouch. Without it, each direction gets its own default.
				unitAnimationController.OverrideAnimation(unitAnimationOverride.IdleToCrouch, AnimationIndex.IdleToCrouch);
				unitAnimationController.OverrideAnimation(unitAnimationOverride.IdleToCrouch, AnimationIndex.CrouchToIdle);
			}
			else
			{
				unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.IdleToCrouchIdle));
				unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.CrouchToIdle));
			}
		}
		
		public void SetBasicWalk()
		{
			if (hasOverride && unitAnimationOverride.Walk != null)
			{
				unitAnimationController.OverrideAnimation(unitAnimationOverride.Walk, AnimationIndex.EmptyHandsWalk);
				return;
			}
		
			unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.Walk));
		}

		public void SetBasicJumpInWater()
		{
			if (hasOverride && unitAnimationOverride.JumpInWater != null)
			{
				// The jump-in and jump-out override clips are written into the HitDefault slot.
				unitAnimationController.OverrideAnimation(unitAnimationOverride.JumpInWater, AnimationIndex.HitDefault);
				return;
			}
			
			unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.JumpInWatter));
		}
		
		public void SetBasicJumpOutOfWater()
		{
			if (hasOverride && unitAnimationOverride.JumpOutOfWater != null)
			{
				unitAnimationController.OverrideAnimation(unitAnimationOverride.JumpOutOfWater, AnimationIndex.HitDefault);
				return;
			}
			
			unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ClimbOnEdge));
		}

		public void SetBasicSwimming()
		{
			if (hasOverride && unitAnimationOverride.Swimming != null)
			{
				// An override swimming clip uses the walk slot, and the swimming idle below uses
				// the idle slot. Either one replaces the land clip until SetBasicWalk or
				// SetBasicIdle writes that slot again.
				unitAnimationController.OverrideAnimation(unitAnimationOverride.Swimming, AnimationIndex.EmptyHandsWalk);
				return;
			}
			
			unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.Swimming));
		}

		public void SetBasicSwimmingIdle()
		{
			if (hasOverride && unitAnimationOverride.SwimmingIdle != null)
			{
				unitAnimationController.OverrideAnimation(unitAnimationOverride.SwimmingIdle, AnimationIndex.EmptyHandsIdle);
				return;
			}
			
			unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.SwimmingIdle));
		}

		public void SetBasicDeath(int damage)
		{
			if (hasOverride && unitAnimationOverride.Death != null && unitAnimationOverride.Death.Count > 0)
			{
				// With several override death clips, one is picked at random. Integer Random.Range
				// excludes Count, so every entry can be chosen.
				unitAnimationController.OverrideAnimation(unitAnimationOverride.Death[Random.Range(0, unitAnimationOverride.Death.Count)], AnimationIndex.Death);
				return;
			}

			unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.Death));
		}
		
		public void SetBasicHitReaction(int damage, bool isFromBehind)
		{
			// A hit from behind with an override clip set takes priority over both the crouch and
			// the damage-based reactions.
			if (isFromBehind && hasOverride && unitAnimationOverride.ReactFromBehind != null)
			{
				unitAnimationController.OverrideAnimation(unitAnimationOverride.ReactFromBehind, AnimationIndex.EmptyHandsReact);
				return;
			}

			// While crouching, the crouch list or its default is used and the method returns
			// early, so the standing reactions never apply.
			if (unitAnimationController.IsInState(AnimatorParameters.States.CROUCH))
			{
				if (hasOverride && unitAnimationOverride.ReactToDamageCrouch != null && hasOverride && unitAnimationOverride.ReactToDamageCrouch.Count > 0)
				{
					// Damage maps to an index: 1 damage gives 0 and 2 gives 1, clamped to the last
					// entry. An index of 2 or more is replaced by a random integer from 2 up to,
					// but not including, Count - 1. For example, with 5 clips and 4 damage the
					// index becomes 2 or 3.
					var damageIndex = Mathf.Clamp(damage - 1, 0, unitAnimationOverride.ReactToDamageCrouch.Count - 1);
					if (damageIndex >= 2)
					{
						damageIndex = Random.Range(2, unitAnimationOverride.ReactToDamageCrouch.Count - 1);
					}
					
					unitAnimationController.OverrideAnimation(unitAnimationOverride.ReactToDamageCrouch[damageIndex], AnimationIndex.EmptyHandsReact);
				}
				else
				{
					unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ReactOnHitCrouch));
				}
				
				return;	
			}
			
			if (hasOverride && unitAnimationOverride.ReactToDamage != null && hasOverride && unitAnimationOverride.ReactToDamage.Count > 0)
			{
				// Uses the same damage-to-index mapping as the crouch branch, applied to the
				// standing reaction list.
				var damageIndex = Mathf.Clamp(damage - 1, 0, unitAnimationOverride.ReactToDamage.Count - 1);
				if (damageIndex >= 2)
				{
					damageIndex = Random.Range(2, unitAnimationOverride.ReactToDamage.Count - 1);
				}
				
				unitAnimationController.OverrideAnimation(unitAnimationOverride.ReactToDamage[damageIndex], AnimationIndex.EmptyHandsReact);
			}
			else
			{
				unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ReactOnHit));
			}
		}
		
		/// <summary>
		/// Returns the clip without applying it. The default path reads overrideClip from the entry
		/// returned by GetAnimation.
		/// </summary>
		public AnimationClip GetBasicJumpInWaterClip()
		{
			if (hasOverride && unitAnimationOverride.JumpInWater != null)
			{
				return unitAnimationOverride.JumpInWater;
			}

			return ItemAnimatorController.Instance.GetAnimation(AnimationClipType.JumpInWatter).overrideClip;
		}
		
		public AnimationClip GetBasicJumpOutOfWaterClip()
		{
			if (hasOverride && unitAnimationOverride.JumpOutOfWater != null)
			{
				return unitAnimationOverride.JumpOutOfWater;
			}

			return ItemAnimatorController.Instance.GetAnimation(AnimationClipType.ClimbOnEdge).overrideClip;
		}
		
		public void SetBasicReactInWaterClip()
		{
			if (hasOverride && unitAnimationOverride.ReactInWater != null)
			{
				unitAnimationController.OverrideAnimation(unitAnimationOverride.ReactInWater, AnimationIndex.EmptyHandsReact);
			}
			else
			{
				// Here the default's overrideClip is placed into the same explicit slot as the
				// override clip. The death-in-water and resurrect setters below do the same.
				unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.DamageInWater).overrideClip, AnimationIndex.EmptyHandsReact);
			}
		}
		
		public void SetBasicDeathInWaterClip()
		{
			if (hasOverride && unitAnimationOverride.DeathInWater != null)
			{
				unitAnimationController.OverrideAnimation(unitAnimationOverride.DeathInWater, AnimationIndex.Death);
			}
			else
			{
				unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.DeathInWater).overrideClip, AnimationIndex.Death);
			}
		}
		
		public void SetBasicResurrect()
		{
			if (hasOverride && unitAnimationOverride.Resurrect != null)
			{
				unitAnimationController.OverrideAnimation(unitAnimationOverride.Resurrect, AnimationIndex.Resurrect);
			}
			else
			{
				unitAnimationController.OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.Resurrect).overrideClip, AnimationIndex.Resurrect);
			}
		}
		#endregion
	}
}
