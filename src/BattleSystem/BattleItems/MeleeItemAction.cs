/*
 * Melee attack action that decides whether a grid node holds an attackable enemy the owner can
 * reach across tile levels. It then plays the hit animation and applies damage when the
 * animation's HitTarget event arrives. Damage starts from the base value and is adjusted by attack
 * direction, attacker traits and target traits. GetCalculatedDamage repeats only the attacker-side
 * part for estimates. A locked tesla coil is activated instead of damaged. The finishAttack flag,
 * set by TakeDamage, decides whether CheckFinish ends the action once animations report finished.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class MeleeItemAction : AttackItemAction
    {
        private string alias;
        public override string Name => alias;

        /// <summary>
        /// Read by CheckFinish. Each TakeDamage call overwrites it, so a false argument keeps the
        /// action from finishing there.
        /// </summary>
        protected bool finishAttack = true;

        public MeleeItemAction(int range, string alias, int damage, int totalAttacks, AnimationUnitSetup animationUnitSetup,
            IUnit owner, WeaponItemType weaponItemType, bool isTemporarily = false, bool isEquiptable = false)
            : base(range, totalAttacks, animationUnitSetup, owner, isTemporarily, isEquiptable, 0, weaponItemType)
        {
            this.searchType = GridSearchType.SightReachable;
            // An empty alias falls back to "Melee". A null alias throws on Length.
            this.alias = alias.Length > 0 ? alias : "Melee";
            this.Damage = damage;
            // The visual item is looked up by the setup's visual item type. Subclasses may replace
            // it afterwards.
            this.visualItem = VisualItemGenerator.Instance.Get(animationUnitSetup.visualItemType);
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // Airborne AI units cannot be hit in melee.
            AIUnit ai = node.GetActiveObject() as AIUnit;
            if (ai != null && ai.InAir)
                return false;
            // A locked tesla coil is a valid target only while it is not yet activated, regardless
            // of tile levels or enemy status.
            if (node.GetActiveObject() is LockedTeslaCoil)
                return !(node.GetActiveObject() as LockedTeslaCoil).IsActivated;

            // Across levels, an elevated tile on either side blocks the attack. Normal to sunken
            // needs the sunken tile to be flooded. Sunken to normal is allowed.
            if (owner.currentNode.tileLevel != node.tileLevel)
            {
                if (owner.currentNode.tileLevel == TileLevel.Elevated)
                    return false;
                if (node.tileLevel == TileLevel.Elevated)
                    return false;
                if (owner.currentNode.tileLevel == TileLevel.Normal && node.tileLevel == TileLevel.Sunken && !node.TileCharacteristics.flooded)
                    return false;
                
            }
            // The occupant must be an enemy of the owner and also implement IAttackable.
            return (node.GetActiveObject() != null && node.GetActiveObject().IsEnemyTo(owner)) && (node.GetActiveObject() as IAttackable) != null;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            // Overrides the animation with the clip for this setup, then triggers the default hit.
            owner.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            owner.GetAnimationController().HitActionDefault();
            // The waiting system starts at 2 before the hit-state callback is registered.
            // CheckFinish only ends the action once it reports IsFinished.
            animationWaitingSystem.SetInitial(2);
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, 0f);

        }

        /// <summary>
        /// Reached from OnAnimationEventReceived when the HitTarget event fires.
        /// </summary>
        public override void ApplyEffectsOnHit()
        {
            // A coil is activated and the action finishes one frame later, skipping damage
            // entirely.
            if (target?.GetActiveObject() is LockedTeslaCoil)
            {
                (target?.GetActiveObject() as LockedTeslaCoil).Activate();
                (owner as Units.Unit).StartCoroutine(FinishAttack());
                return;
            }
            IAttackable attackabletarget = target?.GetActiveObject() as IAttackable;
            TakeDamage(attackabletarget, target);
        }

        /// <summary>
        /// Passing finishAttack false leaves the action open after the damage, for callers that
        /// continue it themselves.
        /// </summary>
        protected void TakeDamage(IAttackable attackabletarget, Node targetNode, bool finishAttack = true)
        {
            this.finishAttack = finishAttack;
            int calculatedDamage = CalculateMeleeDamage(owner, attackabletarget, targetNode, out bool isFromBehind);
            Evasive evasiveTrait = owner.GetTraitByType<Evasive>() as Evasive;

            // When the attacker's Evasive trait is active, no damage is dealt and the trait is
            // activated instead.
            if (evasiveTrait == null || !evasiveTrait.IsActive)
            {
                
                if (attackabletarget is IUnit)
                {
                    IUnit unit = attackabletarget as IUnit;
                    // Bloodlust activates when this hit will bring the target to zero or below,
                    // before the damage is applied. Example: a target at 3 HP and a 3-damage hit
                    // qualifies.
                    if (unit.GetHealthPoints() <= calculatedDamage && owner.GetTraitByType<Bloodlust>() is Bloodlust bloodLust)
                    {
                        bloodLust.Activate();
                    }
                    unit.Attacker = owner;

                }
                // OnReactionFinished is passed so the target's reaction reports back to this
                // action.
                attackabletarget?.TakeDamage(calculatedDamage, OnReactionFinished, isFromBehind);
                if(visualItem == null)
                    ShowEffect(1, (owner as Unit)?.transform);
            }
            else if (evasiveTrait.IsActive)
            {
                evasiveTrait.Activate();
            }
        }
        /// <summary>
        /// Order matters. Attacks from behind add 1. Coward below half health, or Weak, subtracts
        /// 1. Brave below half health, or Strong, adds 1. Berseker at or below half health doubles
        /// the value. Bonus traits add, anathema traits subtract, and target reductions subtract.
        /// An active TickSkinned replaces the result. Example: Damage 3 from behind is 4, Strong
        /// makes 5, Berseker doubles to 10, and a +1 bonus gives 11.
        /// </summary>
        protected int CalculateMeleeDamage(IUnit attacker, IAttackable attackableTarget, Node targetNode, out bool isFromBehind)
        {
            isFromBehind = IsFromBehind(attacker.currentNode, attackableTarget, targetNode);
            int calculatedDamage = isFromBehind ? Damage + 1 : Damage;
            // && binds tighter than ||, so Weak alone subtracts 1 at any health. Coward and Weak
            // together still subtract only once. Half health uses integer division: an initial 5
            // gives 2.
            if (attacker.GetTraitByType<Coward>() != null && attacker.GetHealthPoints() < attacker.GetInitialHealthPoints() / 2 || attacker.GetTraitByType<Weak>() != null)
            {
                calculatedDamage--;
            }
            if (attacker.GetTraitByType<Brave>() != null && attacker.GetHealthPoints() < attacker.GetInitialHealthPoints() / 2 || attacker.GetTraitByType<Strong>() != null)
            {
                calculatedDamage++;
            }

            if (attacker.GetTraitByType<Berseker>() != null && attacker.GetHealthPoints() <= attacker.GetInitialHealthPoints() / 2)
            {
                calculatedDamage = calculatedDamage * 2;
            }
            List<ITrait> attackerTraitBonus = attacker.GetAllTraitsByType<MeleeBonusTrait>();
            if (attackerTraitBonus != null)
            {
                attackerTraitBonus.ForEach(t => calculatedDamage += t.Value);
            }
            List<ITrait> attackerAnathemaTrait = attacker.GetAllTraitsByType<DamageAnatheme>();
            if (attackerAnathemaTrait != null)
            {
                attackerAnathemaTrait.ForEach(t => calculatedDamage -= t.Value);
            }
            IUnit attackableUnit = attackableTarget as IUnit;
            if (attackableUnit != null)
            {
                attackableUnit.GetAllTraitsByType<MeleeDamageReductionTrait>().ForEach(t => calculatedDamage -= t.Value);
                TickSkinned skinnedTrait = attackableUnit.GetTraitByType<TickSkinned>() as TickSkinned;
                if (skinnedTrait != null && skinnedTrait.IsActive)
                {
                    // TickSkinned sets the damage to its own value rather than reducing it.
                    calculatedDamage = skinnedTrait.Value;
                }
            }

            return calculatedDamage;
        }

        protected override void CheckFinish()
        {
            if (animationWaitingSystem.IsFinished && finishAttack)
            {
                (owner as Unit).StartCoroutine(FinishAttack());
            }
        }
        /// <summary>
        /// Waits one frame before invoking onActionFinished.
        /// </summary>
        protected IEnumerator FinishAttack()
        {
            yield return null;
            onActionFinished?.Invoke();
        }
        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                // Unsubscribes before applying, so the hit lands once even if the event repeats.
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }
        /// <summary>
        /// Estimate used outside the attack itself. Props get the base Damage. Units get the
        /// direction bonus and the attacker traits, but not the target reductions or TickSkinned,
        /// so the result can differ from CalculateMeleeDamage.
        /// </summary>
        public override int GetCalculatedDamage(Node originNode, IUnit owner, IAttackable attackabletarget, bool isEstimate)
        {
            if (attackabletarget is Prop)
                return Damage;

            float angle = Vector3.Angle((owner as Unit).transform.position, (attackabletarget as Unit).transform.position);
            int targetDirection = ActionPullTargetFinderUtils.DirectionTargetNode(owner.currentNode, (attackabletarget as Unit).currentNode);
            // Adds 1 when the direction from the owner to the target matches the target's
            // orientation.
            int calculatedDamage = (attackabletarget != null && targetDirection == attackabletarget.GetCurrentOrientation()) ? Damage + 1 : Damage;
            if (owner.GetTraitByType<Coward>() != null && owner.GetHealthPoints() < owner.GetInitialHealthPoints() / 2 || owner.GetTraitByType<Weak>() != null)
            {
                calculatedDamage--;
            }
            if (owner.GetTraitByType<Brave>() != null && owner.GetHealthPoints() < owner.GetInitialHealthPoints() / 2 || owner.GetTraitByType<Strong>() != null)
            {
                calculatedDamage++;
            }

            if (owner.GetTraitByType<Berseker>() != null && owner.GetHealthPoints() <= owner.GetInitialHealthPoints() / 2)
            {
                calculatedDamage = calculatedDamage * 2;
            }
            List<ITrait> attackerTraitBonus = owner.GetAllTraitsByType<MeleeBonusTrait>();
            if (attackerTraitBonus != null)
            {
                attackerTraitBonus.ForEach(t => calculatedDamage += t.Value);
            }
            List<ITrait> attackerAnathemaTrait = owner.GetAllTraitsByType<DamageAnatheme>();
            if (attackerAnathemaTrait != null)
            {
                attackerAnathemaTrait.ForEach(t => calculatedDamage -= t.Value);
            }

            return calculatedDamage;
        }

        /// <summary>
        /// Spawns the particle registered under this action's Name, parented with zero local
        /// position and rotation. If none is registered, nothing is shown.
        /// </summary>
        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
            GameObject effect = VisualItemGenerator.Instance.GetParticle(Name);
            if (effect == null)
                return;
            GameObject newEffect = GameObject.Instantiate(effect, parent);
            newEffect.transform.localPosition = Vector3.zero;
            newEffect.transform.localEulerAngles = Vector3.zero;
        }
    }
}
