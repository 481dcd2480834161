/*
 * Support action that needs no target and blesses the owner's side. StartItemAction plays the
 * default hit animation and marks animationWaitingSystem as started. When the HitTarget event
 * arrives, the handler unsubscribes and calls ApplyEffectsOnHit. That applies a one-turn blessing
 * to every non-enemy unit reachable from the owner's node. The preview lists the same allies with
 * zero damage and the Blessing buff, and two particle ids separate the caster's effect from the
 * one shown on allies.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.Animations;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.Core;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class BlessingItemAction : AttackItemAction
    {
        private string alias;
        /// <summary>
        /// Number of turns each ActionEffectBlessed lasts.
        /// </summary>
        private const int TURN_COUNT = 1;

        public BlessingItemAction(int range, int effectCooldown, string alias, int totalAttacks,
                                  AnimationUnitSetup animationUnitSetup, WeaponItemType weaponItemType, IUnit owner) 
            : base(range, totalAttacks, animationUnitSetup, owner, false, false, effectCooldown, weaponItemType)
        {
            searchType = GridSearchType.AllTilesWithCharacters;
            // An empty alias falls back to "Blessing"; Name returns this value, and the caster
            // particle is looked up by it.
            this.alias = alias.Length > 0 ? alias : "Blessing";
            WithoutTarget = true;
        }

        public override string Name => alias;

        public override bool CanExecuteOnTarget(IUnit owner, Node node) {
            // Any occupant that is not an enemy of the owner is valid, including non-unit objects
            // and the owner itself.
            bool res = node.GetActiveObject() is { } ao && !ao.IsEnemyTo(owner);
            return res;
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                // Unsubscribing before applying effects makes sure a repeated HitTarget event
                // cannot bless everyone a second time.
                _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            Unit unit = (Unit)owner;
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
            animationWaitingSystem.Started();
        }

        public override void ApplyEffectsOnHit() 
        {
            // Registers the end of the action against the IN_DEFAULT_HIT animator state, so the
            // action finishes when that hit animation completes.
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
            ShowEffect(1, (_owner as Unit).transform, null);
            // Every ally receives the blessing, but only units other than the owner get particle
            // id 2; the owner already shows id 1.
            foreach (var unit in GetAllies(_owner.currentNode))
            {
                ApplyEffect(unit, null, new ActionEffectBlessed(TURN_COUNT));
                if (unit != _owner as Unit)
                {
                    ShowEffect(2, unit.transform, null);
                }
            }
        }

        private IEnumerable<Unit> GetAllies(Node originNode) {
            // The node passed in must hold a Unit, because its reachable nodes are searched from
            // that unit's currentNode.
            Unit self = originNode.GetActiveObject() as Unit;
            // The search uses this action's searchType (all tiles with characters) and keeps only
            // Unit occupants that are not enemies of self.
            return self.getReachableNodes(self.currentNode, this)
                       .FindAll(n => n.GetActiveObject() is { } ao && ao is Unit && !ao.IsEnemyTo(self))
                       .Select(n => n.GetActiveObject() as Unit);
        }

        public override List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            List<DamageInfo> res = base.GetAffectedNodes(originNode, targetNode, grid);
            IEnumerable<Unit> allies = GetAllies(originNode);

            foreach (Unit unit in allies) {
                // Each ally is added with zero damage so the preview shows only its buffs, which
                // include Blessing.
                res.Add(new(unit, unit.currentNode, 0, GetAttackBuffs(unit)));
            }

            return res;
        }

        public override List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            List<BuffID> res = base.GetAttackBuffs(targetUnit);
            res.Add(BuffID.Blessing);
            return res;
        }

        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
            // Id 1 spawns the particle named after this action; id 2 spawns the generic "BuffGood"
            // particle; any other id spawns nothing. Both are centred on the parent with no
            // rotation.
            if(id == 1)
            {
                GameObject particle = Object.Instantiate(VisualItemGenerator.Instance.GetParticle(Name), parent);
                particle.transform.localPosition = Vector3.zero;
                particle.transform.localEulerAngles = Vector3.zero;
            }
            else if(id == 2)
            {
                GameObject particle = Object.Instantiate(VisualItemGenerator.Instance.GetParticle("BuffGood"), parent);
                particle.transform.localPosition = Vector3.zero;
                particle.transform.localEulerAngles = Vector3.zero;
            }
        }
    }
}
