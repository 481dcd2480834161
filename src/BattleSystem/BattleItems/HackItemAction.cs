/*
 * A hacking action that takes over enemy robots or marks the librarian as hacked; gates are valid
 * targets, but applying the hack changes nothing for them. Starting the action plays its animation
 * and registers one wait with animationWaitingSystem. The HitTarget animation event then starts a
 * coroutine that flies a trail from the owner's hook to the target's hook, shows a zap, applies
 * the hack and completes the wait. Hacking an AIUnit also records its kind in Dialogue System Lua
 * variables and triggers an achievement once all three kinds are recorded.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Library.Utils;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Linq;


using VeldeFen.Highwater.Social.Achievements;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    using Units;

    public class HackItemAction : AttackItemAction
    {
        protected string alias;

        public override string Name => alias;

        public HackItemAction(int range, int effectCooldown, string alias,
            int totalAttacks, AnimationUnitSetup animationSetup, Inventory.WeaponItemType weaponItemType, IUnit owner)
            : base(range, totalAttacks, animationSetup, owner, false, false, effectCooldown, weaponItemType)
        {
            // Targets are searched over every node rather than limited by range.
            searchType = GridSearchType.AllNodes;
            this.alias = alias.Length > 0 ? alias : "Hack";
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // A hack target is valid only if it is an enemy robot AIUnit.
            var result = node.GetActiveObject() is AIUnit unit && unit.IsEnemyTo(owner) && unit.IsRobot;
            // Gates and gate elements are always valid. The librarian is valid only when the owner
            // stands on one of the eight nodes around it.
            if (!result && (node.GetActiveObject() is GateProp || node.GetActiveObject() is GatePropElement || node.GetActiveObject() is TheLibrarian))
            {
                var librarian = node.GetActiveObject() as TheLibrarian;

                return (librarian == null || librarian.currentNode.NeighboursAll.Any(n => n.GetActiveObject() == owner));
            }

            return result;
        }

        public override System.Collections.Generic.List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            var buffs = base.GetAttackBuffs(targetUnit);
            buffs.Add(BuffID.Hacked);
            return buffs;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            var unit = (Unit)owner;
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
            // This single wait is completed by OnHitAnimationFinished inside HackTarget.
            animationWaitingSystem.Started();
        }

        public override void ApplyEffectsOnHit()
        {
            // A gate target falls through both checks and is left unchanged.
            if (target.GetActiveObject() is TheLibrarian librarian)
            {
                librarian.IsHacked = true;
                return;
            }

            if (target.GetActiveObject() is not AIUnit targetUnit)
            {
                return;
            }

            var unit = _owner as Unit;
            if (unit == null)
            {
                return;
            }

            // The owner takes over the hacked robot's actions.
            unit.SetRobotActions(targetUnit);
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent != AnimationEvents.HitTarget)
            {
                return;
            }

            // Unsubscribing on the first HitTarget means the hack coroutine starts only once per
            // action.
            _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            ((MonoBehaviour)_owner).StartCoroutine(HackTarget());
        }

        private IEnumerator HackTarget()
        {
            // Salen los "hooks", se conecta con el hook del robot y se le manda el exploit
            var trailPrefab = VisualItemGenerator.Instance.GetParticle("HackTrail");
            var trail = Object.Instantiate(trailPrefab);
            Transform targetHookPosition = null;
            AIUnit aiUnitTarget = null;

            if (target.GetActiveObject() is AIUnit aiUnit)
            {
                aiUnitTarget = aiUnit;
                targetHookPosition = aiUnit.HookPosition;
            }
            else if (target.GetActiveObject() is TheLibrarian librarian)
            {
                targetHookPosition = librarian.HookPosition;
            }
            // When there is no hook, the trail is removed and the animation wait completes. When
            // the owner is not a Unit, the coroutine ends before OnHitAnimationFinished runs and
            // the trail is never destroyed.
            if (targetHookPosition == null)
            {
                Object.Destroy(trail.gameObject);
                OnHitAnimationFinished();
                yield break;
            }

            if (_owner is not Unit unit)
            {
                yield break;
            }

            trail.transform.position = unit.HookPosition.position;

            // The trail moves at 30 units per second until it is within 0.1 of the hook; a 6-unit
            // gap takes about 0.2 seconds.
            while (!GeometryUtils.AreCloseEnough(trail.transform.position, targetHookPosition.position, 0.1f))
            {
                trail.transform.position =
                    Vector3.MoveTowards(trail.transform.position, targetHookPosition.position,
                        30f * Time.deltaTime);
                yield return null;
            }

            ShowZap(targetHookPosition);
            // The hack lands 0.2 seconds after the zap, the wait completes 1 second later, and the
            // trail stays another 0.5 seconds before it is destroyed.
            yield return new WaitForSeconds(0.2f);
            ApplyEffectsOnHit();

            yield return new WaitForSeconds(1.0f);
            OnHitAnimationFinished();
            yield return new WaitForSeconds(0.5f);

            Object.Destroy(trail.gameObject);

            // Only AIUnit targets count toward the achievement; the librarian does not.
            if (aiUnitTarget != null)
            {
                HackedUnitTryTriggerAchievement(aiUnitTarget.CharacterId);
            }
        }

        /// <summary>
        /// Records this kind as hacked, then triggers Expert only when the dog, robot and drone
        /// flags are all set, whether by this hack or by earlier ones.
        /// </summary>
        private void HackedUnitTryTriggerAchievement(string charId)
        {
            DialogueLua.SetVariable(GetHackedVariable(charId), true);

            if (!DialogueLua.GetVariable("HackedDog").asBool)
            {
                return;
            }
            if (!DialogueLua.GetVariable("HackedRobot").asBool)
            {
                return;
            }
            if (!DialogueLua.GetVariable("HackedDrone").asBool)
            {
                return;
            }

            AchievementManager.Trigger(AchievementId.Expert);
        }

        private static string GetHackedVariable(string charId)
        {
            if (charId.StartsWith("Animal/Dog"))
            {
                return "HackedDog";
            }
            if (charId.StartsWith("Enemy/RobotBasic"))
            {
                return "HackedRobot";
            }
            // Any character id that starts with neither the dog prefix nor the basic robot prefix
            // counts as a drone.
            return "HackedDrone";
        }

        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
            // Only effect id 1 shows a particle, looked up by this item's name and placed at the
            // parent's origin.
            if (id == 1)
            {
                var particle = Object.Instantiate(VisualItemGenerator.Instance.GetParticle(Name), parent);
                particle.transform.localPosition = Vector3.zero;
                particle.transform.localEulerAngles = Vector3.zero;
            }
        }

        private void ShowZap(Transform parent)
        {
            // The zap particle is looked up by the item's name with a React suffix.
            var particle = Object.Instantiate(VisualItemGenerator.Instance.GetParticle(Name + "React"), parent);
            particle.transform.localPosition = Vector3.zero;
            particle.transform.localEulerAngles = Vector3.zero;
        }
    }
}
