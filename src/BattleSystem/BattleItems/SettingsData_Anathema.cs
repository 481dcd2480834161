/*
 * Defines the battle effects that items put on units and nodes. Each is an ActionEffect subclass
 * whose TryToExecuteEffect coroutine callers run at a given execution time. Most of them check
 * turnCount and the execution time, yield once, then change the unit's traits or stats and count
 * turnCount down. The effects that report IsInstantWithDuration apply their change on the first
 * INSTANT call when ShouldPreformOnApply allows it. They then switch their own executionTime, so
 * later calls count the duration down and undo the change at zero. ActionEffectData lets
 * ScriptableObject assets produce effect instances, and ActionEffectExtensions stores and consumes
 * pending attack effects on units and nodes.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems {
    
    #region ActionEffectAnathema

    /// <summary>
    /// Penalty of -1 movement range plus DamageAnatheme, kept for turnCount pre-turn steps; its
    /// GlobalTarget type pairs with the null-unitTarget check below, which lets any passed unit
    /// through.
    /// </summary>
    public class ActionEffectAnathema : ActionEffect {
        
        /// <summary>
        /// Both traits are made once and kept in fields so that RemoveTemporaryTrait later receives
        /// the same objects that AddTemporaryTrait was given.
        /// </summary>
        private ITrait movementTrait;
        private ITrait meleeBonusTrait;
        
        public ActionEffectAnathema(int turnCount) {
            this.turnCount = turnCount;
            effectType = ActionEffectType.GlobalTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            movementTrait = new MovementRangeTrait() { movementBoost = -1 };
            meleeBonusTrait = new DamageAnatheme();
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount > 0 && executionTime == this.executionTime) {
                if (unit == unitTarget || unitTarget == null) {
                    yield return null;

                    // On the apply call the traits go on and executionTime moves to PRE_TURN, so
                    // only pre-turn calls match afterwards. Example with turnCount 2: the INSTANT
                    // call adds the traits, the first PRE_TURN call leaves 1, and the second
                    // leaves 0 and removes both traits.
                    if (ShouldPreformOnApply()) {
                        unit.AddTemporaryTrait(movementTrait);
                        unit.AddTemporaryTrait(meleeBonusTrait);
                        this.executionTime = ActionEffectExecutionTime.PRE_TURN;
                    } else {
                        turnCount--;

                        if (turnCount <= 0) {
                            unit.RemoveTemporaryTrait(movementTrait);
                            unit.RemoveTemporaryTrait(meleeBonusTrait);
                        }   
                    }
                }
            }
        }
        
        /// <summary>
        /// Marks the effect as applied instantly yet lasting, which fits the switch from INSTANT to
        /// PRE_TURN above.
        /// </summary>
        public override bool IsInstantWithDuration() {
            return true;
        }
    }
    #endregion

    #region ActionEffectBleeding

    /// <summary>
    /// Deals damage to a living Unit at post-turn and keeps the coroutine running until the damage
    /// callback reports that it is done.
    /// </summary>
    public class ActionEffectBleeding : ActionEffect {
        
        private readonly int damage;

        /// <summary>
        /// True while a TakeDamage call is in flight; DamageReceived clears it and the loop below
        /// polls it each frame.
        /// </summary>
        private bool receivingDamage;
        
        public ActionEffectBleeding(int damage) {
            this.damage = 1;
            turnCount = 2;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.POST_TURN;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            // Reset on each call so a flag left over from an earlier call does not carry into this
            // one.
            receivingDamage = false;
            
            if (turnCount > 0 && ShouldPreformEffect(executionTime, unit, node)) {
                
                if (executionTime == this.executionTime) {
                    // Dead units and non-Unit targets are skipped, but the turn below still counts
                    // down.
                    if (unit is Unit { IsDead: false } targetUnit) {
                        // Set before TakeDamage so that a callback firing during that call clears
                        // the flag instead of being overwritten afterwards.
                        receivingDamage = true;
                        targetUnit.TakeDamage(damage, DamageReceived, false);
                    }
                }
                
                // Counts down on every call that passes ShouldPreformEffect, including calls at
                // other execution times where no damage is dealt; with turnCount 2 the effect ends
                // after two such calls.
                turnCount--;
                
                // When no damage was started the flag is still false and the loop is skipped at
                // once.
                while (receivingDamage) {
                    yield return null;
                }
            }
        }

        private void DamageReceived() {
            receivingDamage = false;
        }
        
        public override BuffID GetBuffID() {
            return BuffID.Bleeding;
        }

        protected override bool CanBeApplied(IUnit unit) {
            // AI units that are robots, by flag or by the RobotAI decision tree type, cannot
            // bleed; any other non-null unit can.
            if (unit is AIUnit aiUnit) {
                return !aiUnit.IsRobot && !aiUnit.IsSpecificType(AI.Core.DecisionTreeType.RobotAI);
            }

            return unit != null;
        }
    }
    #endregion
    
    #region ActionEffectBlessed

    /// <summary>
    /// Buff raising movement range and melee damage by 1 each for turnCount pre-turn steps, using
    /// the same apply-then-count-down cycle as ActionEffectAnathema.
    /// </summary>
    public class ActionEffectBlessed : ActionEffect {
        
        private ITrait movementTrait;
        private ITrait meleeBonusTrait;

        public ActionEffectBlessed(int turnCount) {
            this.turnCount = turnCount;
            effectType = ActionEffectType.GlobalTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            movementTrait = new MovementRangeTrait() { movementBoost = 1 };
            meleeBonusTrait = new MeleeBonusTrait() { bonusDamage = 1 };
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount > 0 && executionTime == this.executionTime) {
                if (unit == unitTarget || unitTarget == null) {
                    yield return null;

                    if (ShouldPreformOnApply()) {
                        unit.AddTemporaryTrait(movementTrait);
                        unit.AddTemporaryTrait(meleeBonusTrait);
                        this.executionTime = ActionEffectExecutionTime.PRE_TURN;
                    } else {
                        turnCount--;

                        if (turnCount <= 0) {
                            unit.RemoveTemporaryTrait(movementTrait);
                            unit.RemoveTemporaryTrait(meleeBonusTrait);
                        }   
                    }
                }
            }
        }
        
        public override bool IsInstantWithDuration() {
            return true;
        }
        
        public override BuffID GetBuffID() {
            return BuffID.Blessing;
        }
    }
    #endregion
    
    #region ActionEffectBloodlustToSelf

    /// <summary>
    /// Plays a particle and a reaction animation on the acting unit, then gives it a new Bloodlust
    /// trait; it runs only while the unit has a selected item action and casts the unit to Unit.
    /// </summary>
    public class ActionEffectBloodlustToSelf : ActionEffect {

        public ActionEffectBloodlustToSelf(int turnCount) {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount > 0 && executionTime == this.executionTime && unit.GetSelectedItemAction() != null) {
                yield return null;

                var self = (Unit) unit;
                
                ShowLuckyParticles(self.transform);
                // The waits pace the sequence: particles, 1 s, reaction animation, 1.2 s, then the
                // trait, so the trait lands about 2.2 s after the first yield.
                yield return new WaitForSeconds(1.0f);

                // The LuckyReact clip replaces the animation before HitReaction plays it.
                self.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.LuckyReact));
                self.GetAnimationController().HitReaction();
                yield return new WaitForSeconds(1.2f);
                
                // A fresh Bloodlust instance is created on each run, so nothing here removes it
                // later.
                self.AddTemporaryTrait(new Bloodlust());

                turnCount--;
            }
        }
        
        private void ShowLuckyParticles(Transform parent) {
            // Spawns the WarChantReact particle as a child of the given transform at zero local
            // offset and rotation, so it moves with the unit.
            var obj = UnityEngine.Object.Instantiate(VisualItemGenerator.Instance.GetParticle("WarChantReact"), parent);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localEulerAngles = Vector3.zero;
        }
    }
    
    #endregion
    #region ActionEffectBurn

    /// <summary>
    /// Fire on a node or unit: each pass at POST_CYCLE_TURN deals FLAME_DAMAGE to a living Unit,
    /// and when the turns run out the node stops burning and the flame object is destroyed.
    /// </summary>
    public class ActionEffectBurn : ActionEffect {
        private const int FLAME_DAMAGE = 1;

        public readonly GameObject FlameObject;

        /// <summary>
        /// Exposes the remaining turns so a fire effect spread to another unit can copy them.
        /// </summary>
        public int TurnCount => turnCount;

        public ActionEffectBurn(int turnCount, GameObject flameObject, ActionEffectType effectType) {
            this.turnCount = turnCount;
            FlameObject = flameObject;
            this.effectType = effectType;
            executionTime = ActionEffectExecutionTime.POST_CYCLE_TURN;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            // The countdown runs on every call that passes ShouldPreformEffect; damage is dealt
            // only when the time is POST_CYCLE_TURN.
            if (turnCount > 0 && ShouldPreformEffect(executionTime, unit, node)) {
                if (executionTime == this.executionTime) {
                    if (unit is Unit { IsDead: false } targetUnit) {
                        // TakeDamage gets no callback here, so a fixed 0.5 s wait stands in for
                        // waiting on the damage.
                        targetUnit.TakeDamage(FLAME_DAMAGE, null, false);
                        yield return new WaitForSeconds(0.5f);
                    }
                }

                turnCount--;

                // Uses == 0, so cleanup happens once, on the call that takes turnCount from 1 to
                // 0. Example: with turnCount 2 the second passing call clears onFire and destroys
                // the flame.
                if (turnCount == 0) {
                    if (node != null) {
                        node.TileCharacteristics.onFire = false;
                    }
                    UnityEngine.Object.Destroy(FlameObject);
                }
                
                yield return null;
            }
        }

        /// <summary>
        /// At the matching time, asks for focus when a living unit is about to be hit or when this
        /// is the last turn, whose pass removes the flame.
        /// </summary>
        public override bool ShouldFocusBeforePerform(ActionEffectExecutionTime eventTime, IUnit unit, Node node) {
            if (eventTime == executionTime) {
                return turnCount == 1 || unit is Unit { IsDead: false };
            }

            return false;
        }

        /// <summary>
        /// When a unit steps onto a nodeTarget that is still on fire, a new ActionEffectSetOnFire
        /// carrying the remaining turns is recorded with UndoManager before it is executed
        /// instantly on that unit.
        /// </summary>
        protected override void OnUnitReachedNode(Unit unit) {
            if (nodeTarget == null) {
                return;
            }

            if (!nodeTarget.TileCharacteristics.onFire) {
                return;
            }

            var fireEffect = new ActionEffectSetOnFire(FLAME_DAMAGE, FlameObject, TurnCount);
            UndoManager.Record(fireEffect);
            unit.TryToExecuteEffect(fireEffect, ActionEffectExecutionTime.INSTANT, unit, nodeTarget);
        }

        /// <summary>
        /// Zeroing turnCount makes later calls fail the turnCount &gt; 0 check, so a dead unit
        /// takes no more passes and the == 0 cleanup does not run again.
        /// </summary>
        protected override void OnUnitDied(IUnit unit) {
            base.OnUnitDied(unit);
            turnCount = 0;
            UnityEngine.Object.Destroy(FlameObject);
        }

        public override BuffID GetBuffID() {
            return BuffID.Fire;
        }
    }
    #endregion

    #region ActionEffectDamageReduction

    /// <summary>
    /// Sets the unit's DamageReduction to the given value on the apply call and resets it to 0 once
    /// turnCount pre-turn steps have passed.
    /// </summary>
    public class ActionEffectDamageReduction : ActionEffect {
        
        private readonly int _damage;
        
        public ActionEffectDamageReduction(int damage, int turnCount) {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            _damage = damage;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount <= 0) {
                yield break;
            }

            if (executionTime != this.executionTime || (unit != unitTarget && unitTarget != null)) {
                yield break;
            }
            
            yield return null;
   
            // ShouldPreformOnApply decides whether this call applies the reduction or counts down
            // an already applied one.
            if (ShouldPreformOnApply()) {
                // Assigns rather than adds, so it replaces any DamageReduction the unit already
                // had.
                unit.DamageReduction = _damage;
                this.executionTime = ActionEffectExecutionTime.PRE_TURN;
            } else {
                turnCount--;

                if (turnCount <= 0) {
                    unit.DamageReduction = 0;
                }   
            }
        }
        
        public override bool IsInstantWithDuration() {
            return true;
        }
    }
    #endregion

    #region ActionEffectDamageReductionWithMoveReduction

    /// <summary>
    /// Like ActionEffectDamageReduction, but the apply call also sets the unit's RangeReduction to
    /// a negative move penalty.
    /// </summary>
    public class ActionEffectDamageReductionWithMoveReduction : ActionEffect {
        
        private readonly int _movePoints;
        private readonly int _damageReduction;

        public ActionEffectDamageReductionWithMoveReduction(int damage, int movePointsReduction, int turnCount) {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            _damageReduction = damage;
            // Forced negative whatever sign is passed: 2 and -2 both give -2.
            _movePoints = Mathf.Abs(movePointsReduction) * -1;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount <= 0) {
                yield break;
            }

            if (executionTime != this.executionTime || (unit != unitTarget && unitTarget != null)) {
                yield break;
            }
            
            yield return null;
   
            if (ShouldPreformOnApply()) {
                this.executionTime = ActionEffectExecutionTime.PRE_TURN;
                unit.DamageReduction = _damageReduction;
                unit.RangeReduction = _movePoints;
            } else {
                turnCount--;

                if (turnCount <= 0) {
                    unit.DamageReduction = 0;
                }   
            }
        }
        
        public override bool IsInstantWithDuration() {
            return true;
        }
    }
    #endregion

    #region ActionEffectData

    /// <summary>
    /// Asset holding the type, execution time and turn count that an effect needs; concrete
    /// subclasses turn these settings into runtime ActionEffect objects through GetEffectInstance.
    /// </summary>
    [CreateAssetMenu(fileName = "Data", menuName = "Inventory/List", order = 1)]
    public abstract class ActionEffectData : ScriptableObject {
        public ActionEffectType effectType;
        public ActionEffectExecutionTime executionTime;
        public int turnCount;

        public abstract ActionEffect GetEffectInstance();

        protected ActionEffectData() {
        }
        
    }
    #endregion

    #region ActionEffectDetonation

    /// <summary>
    /// Damages the Unit occupants of the nodes next to targetNode; the target node itself is not
    /// hit.
    /// </summary>
    public class ActionEffectDetonation : ActionEffect {
        
        private readonly Node? targetNode;
        private readonly int damage;
        
        public ActionEffectDetonation(Node? target, int damage) {
            turnCount = 1;
            targetNode = target;
            this.damage = damage;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (executionTime == this.executionTime) {
                // Null neighbour slots are dropped, and active objects that are not Units fall
                // through the as-cast and take no damage.
                foreach (var neighbour in targetNode.Neighbours.Where(n => n != null).ToList()) {
                    if (neighbour.GetActiveObject() != null) {
                        (neighbour.GetActiveObject() as Unit)?.TakeDamage(damage, null, false);
                    }
                }
            }
            
            // Yields once whether or not the execution time matched.
            yield return null;
        }
    }
    #endregion

    #region ActionEffectExtensions

    /// <summary>
    /// Keeps pending attack effects in the AttackEffects lists of units and nodes: the Get methods
    /// find the first effect of type T, and the Use methods also remove it so it is consumed once.
    /// </summary>
    public static class ActionEffectExtensions {
        public static void AddAttackActionEffect(this Unit unit, ActionEffect actionEffect) {
            unit.AttackEffects.Add(actionEffect);
        }

        /// <summary>
        /// List.Find returns null when no effect of type T is stored.
        /// </summary>
        public static ActionEffect GetAttackActionEffectType<T>(this Unit unit) where T: ActionEffect {
            return unit.AttackEffects.Find(E => E is T);
        }
        
        /// <summary>
        /// Only the first matching effect is taken; others of the same type stay in the list for
        /// later calls.
        /// </summary>
        public static ActionEffect UseAttackActionEffectType<T>(this Unit unit) where T: ActionEffect {
            var effect = unit.AttackEffects.Find(E => E is T);
            unit.AttackEffects.Remove(effect);
            return effect;
        }

        public static void AddAttackActionEffect(this Node node, ActionEffect actionEffect) {
            node.AttackEffects.Add(actionEffect);
        }

        public static ActionEffect GetAttackActionEffectType<T>(this Node node) where T: ActionEffect {
            return node.AttackEffects.Find(E => E is T);
        }
        
        public static ActionEffect UseAttackActionEffectType<T>(this Node node) where T: ActionEffect {
            var effect = node.AttackEffects.Find(E => E is T);
            node.AttackEffects.Remove(effect);
            return effect;
        }
    }
    #endregion

    #region ActionEffectHealth

    /// <summary>
    /// Heals once: turnCount is 1, so the first matching call adds the points and later calls exit
    /// early.
    /// </summary>
    public class ActionEffectHealth : ActionEffect {

        private readonly int _healthPoints;
        
        public ActionEffectHealth(int healthPoints) {
            turnCount = 1;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            _healthPoints = healthPoints;
        }
        
        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount <= 0) {
                yield break;
            }

            // A null unitTarget lets any unit through; otherwise only that unit matches.
            if (executionTime != this.executionTime || (unit != unitTarget && unitTarget != null)) {
                yield break;
            }
            
            yield return null;
   
            unit.AddHealthPoints(_healthPoints);
            turnCount--;
        }
    }
    #endregion

    #region ActionEffectHealthWithMoveReduction

    /// <summary>
    /// Heals and sets RangeReduction on each matching INSTANT call while turns remain, using one
    /// turn per call; with turnCount 2 it can apply twice.
    /// </summary>
    public class ActionEffectHealthWithMoveReduction : ActionEffect {
        
        private readonly int _healthPoints;
        private readonly int _movePoints;

        public ActionEffectHealthWithMoveReduction(int health, int moveReduction, int turnCount) {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            _healthPoints = health;
            // Forced negative like the other reductions: 3 and -3 both give -3.
            _movePoints = Mathf.Abs(moveReduction) * -1;
        }
        
        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount <= 0) {
                yield break;
            }

            if (executionTime != this.executionTime || (unit != unitTarget && unitTarget != null)) {
                yield break;
            }
            
            yield return null;
   
            unit.AddHealthPoints(_healthPoints);
            unit.RangeReduction = _movePoints;
            turnCount--;
        }
    }
    #endregion

    #region ActionEffectHollyWater

    /// <summary>
    /// Gives its target unit a shield that ignores one damage instance.
    /// </summary>
    public class ActionEffectHollyWater : ActionEffect {

        public IUnit Target { get; private set; }

        public ActionEffectHollyWater(IUnit target) {
            turnCount = 1;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            unitTarget = target;
        }
        
        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount <= 0) {
                yield break;
            }

            // Requires unit to equal unitTarget exactly; unlike most effects here, a null
            // unitTarget is not a wildcard.
            if (executionTime != this.executionTime || unit != unitTarget) {
                yield break;
            }
            
            yield return null;
            
            // Skipped when the unit already has IgnoreDamage, so shields do not stack; the turn is
            // used up either way.
            if (unit.GetTraitByType<IgnoreDamage>() == null) {
                unit.AddTemporaryTrait(new IgnoreDamage {DamageInstanceCount = 1});
            }

            turnCount--;
        }
    }

    #endregion

    #region ActionEffectLucky

    /// <summary>
    /// Spreads Lucky and Strong to the allies on nodes reachable with the acting unit's selected
    /// item action.
    /// </summary>
    public class ActionEffectLucky : ActionEffect {

        public ActionEffectLucky(int turnCount) {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            // Needs a selected item action, because reach below is measured with it.
            if (turnCount > 0 && executionTime == this.executionTime && unit.GetSelectedItemAction() != null) {
                yield return null;
                
                // Collects the Units on reachable nodes that are not enemies of the caster and are
                // not the caster itself.
                var c = (unit as Unit).getReachableNodes(unit.currentNode, unit.GetSelectedItemAction())
                    .FindAll(delegate (Node n) {
                        var a = n.GetActiveObject();
                        return a != null && a is Unit && !a.IsEnemyTo(unit) && !(a == unit);
                    })
                    .Select(n => n.GetActiveObject() as Unit);
                // Units that already have Lucky are left out, so they play no animation and get no
                // second Lucky or Strong.
                var unitsToAddEffect = c.ToList().Where(a => a.GetTraitByType<Lucky>() == null).ToList();

                foreach (var targetUnit in unitsToAddEffect) {
                    ShowLuckyParticles(targetUnit.transform);
                }
                yield return new WaitForSeconds(1.0f);

                foreach (var targetUnit in unitsToAddEffect) {
                    targetUnit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.LuckyReact));
                    targetUnit.GetAnimationController().HitReaction();
                    // Reactions are staggered 0.2 s apart; with 3 allies the traits arrive 1.0 +
                    // 0.6 + 1.0 = 2.6 s after the first yield.
                    yield return new WaitForSeconds(0.2f);   
                }

                yield return new WaitForSeconds(1.0f);
                
                foreach (var targetUnit in unitsToAddEffect) {
                    targetUnit.AddTemporaryTrait(new Lucky {TurnCount = -1});
                    targetUnit.AddTemporaryTrait(new Strong());
                }

                turnCount--;
            }
        }
        
        private void ShowLuckyParticles(Transform parent) {
            var obj = UnityEngine.Object.Instantiate(VisualItemGenerator.Instance.GetParticle("WarChantReact"), parent);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localEulerAngles = Vector3.zero;
        }
    }

    #endregion

    #region ActionEffectLuckyToSelf

    /// <summary>
    /// Same sequence and timing as ActionEffectBloodlustToSelf, but it grants the acting unit Lucky
    /// with TurnCount -1.
    /// </summary>
    public class ActionEffectLuckyToSelf : ActionEffect {

        public ActionEffectLuckyToSelf(int turnCount) {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount > 0 && executionTime == this.executionTime && unit.GetSelectedItemAction() != null) {
                yield return null;

                var self = (Unit) unit;
                
                ShowLuckyParticles(self.transform);
                yield return new WaitForSeconds(1.0f);

                self.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.LuckyReact));
                self.GetAnimationController().HitReaction();
                yield return new WaitForSeconds(1.2f);
                
                self.AddTemporaryTrait(new Lucky {TurnCount = -1});

                turnCount--;
            }
        }
        
        private void ShowLuckyParticles(Transform parent) {
            var obj = UnityEngine.Object.Instantiate(VisualItemGenerator.Instance.GetParticle("WarChantReact"), parent);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localEulerAngles = Vector3.zero;
        }
    }
    
    #endregion

    #region ActionEffectMeleeDamage

    /// <summary>
    /// Adds a melee damage bonus for turnCount pre-turn steps using the apply-then-count-down
    /// cycle.
    /// </summary>
    public class ActionEffectMeleeDamage : ActionEffect {
        
        /// <summary>
        /// A single instance is kept so that the trait removed at expiry is the same one that was
        /// added.
        /// </summary>
        private readonly ITrait meleeBonusTrait;
        
        public ActionEffectMeleeDamage(int damage, int turnCount) {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            meleeBonusTrait = new MeleeBonusTrait() { bonusDamage = damage };
        }
        
        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount <= 0) {
                yield break;
            }

            if (executionTime != this.executionTime || (unit != unitTarget && unitTarget != null)) {
                yield break;
            }
            
            yield return null;
   
            if (ShouldPreformOnApply()) {
                unit.AddTemporaryTrait(meleeBonusTrait);
                this.executionTime = ActionEffectExecutionTime.PRE_TURN;
            } else {
                turnCount--;

                if (turnCount <= 0) {
                    unit.RemoveTemporaryTrait(meleeBonusTrait);
                }   
            }
        }
        
        public override bool IsInstantWithDuration() {
            return true;
        }
    }
    #endregion

    #region ActionEffectMeleeDamageReductionBooster

    /// <summary>
    /// Same cycle as ActionEffectMeleeDamage, with a MeleeDamageReductionTrait in place of the
    /// damage bonus.
    /// </summary>
    public class ActionEffectMeleeDamageReductionBooster : ActionEffect {
        
        private readonly ITrait meleeDamageReductionTrait;
        
        public ActionEffectMeleeDamageReductionBooster(int damage, int turnCount) {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            meleeDamageReductionTrait = new MeleeDamageReductionTrait() { reductionDamage = damage };
        }
        
        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount <= 0) {
                yield break;
            }

            if (executionTime != this.executionTime || (unit != unitTarget && unitTarget != null)) {
                yield break;
            }
            
            yield return null;
   
            if (ShouldPreformOnApply()) {
                unit.AddTemporaryTrait(meleeDamageReductionTrait);
                this.executionTime = ActionEffectExecutionTime.PRE_TURN;
            } else {
                turnCount--;

                if (turnCount <= 0) {
                    unit.RemoveTemporaryTrait(meleeDamageReductionTrait);
                }   
            }
        }
        
        public override bool IsInstantWithDuration() {
            return true;
        }
    }
    #endregion
    
    #region ActionEffectMeleeDamageWithHealthReduction

    /// <summary>
    /// Trades health for melee damage: the apply call takes health and adds a melee bonus, which
    /// stays for turnCount later post-turn steps.
    /// </summary>
    public class ActionEffectMeleeDamageWithHealthReduction : ActionEffect {


        private readonly int _healthPoints;
        
        private readonly ITrait _meleeBonusTrait;
        
        public ActionEffectMeleeDamageWithHealthReduction(int damage, int healthReduction, int turnCount) {
            this.turnCount = turnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            _meleeBonusTrait = new MeleeBonusTrait() { bonusDamage = damage };
            // Stored as a negative number: a healthReduction of 3 or -3 makes the apply call
            // AddHealthPoints(-3).
            _healthPoints = Mathf.Abs(healthReduction) * -1;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            if (turnCount <= 0) {
                yield break;
            }

            // Needs an exact unitTarget match, so a null target matches no real unit.
            if (executionTime != this.executionTime || unit != unitTarget) {
                yield break;
            }
            
            yield return null;
   
            if (ShouldPreformOnApply()) {
                unit.AddHealthPoints(_healthPoints);
                unit.AddTemporaryTrait(_meleeBonusTrait);
                // Switches to POST_TURN, unlike the PRE_TURN countdown of the other duration
                // effects here, so the bonus expires on post-turn calls.
                this.executionTime = ActionEffectExecutionTime.POST_TURN;
            } else {
                turnCount--;

                if (turnCount <= 0) {
                    unit.RemoveTemporaryTrait(_meleeBonusTrait);
                }   
            }
        }
        
        public override bool IsInstantWithDuration() {
            return true;
        }
    }
    #endregion
}
