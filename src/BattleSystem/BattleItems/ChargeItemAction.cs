/*
 * Runs a charge attack that drives the owner in a straight grid line toward the target node. When
 * the override animation raises AnimationStarted, the handler unsubscribes itself and starts the
 * Move coroutine on the owner's agent. Move damages each unit it runs past and stops on the node
 * just before the first prop on the line. It then resolves the impact: crashing into a prop costs
 * the owner 1 damage and a stun, while the unit at the end of the charge is pushed aside or
 * killed. Each reaction calls animationWaitingSystem.Started before its damage call and passes
 * OnReactionFinished as that call's callback; grid occupancy is moved only after the motion ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Utils;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class ChargeItemAction : AttackItemAction
    {
        /// <summary>
        /// Display name returned by Name; the constructor falls back to "Charge" when it is empty.
        /// </summary>
        private string alias;
        /// <summary>
        /// Static, so all charges share one instance, which the move loop yields every frame
        /// instead of allocating a new one.
        /// </summary>
        private static readonly WaitForEndOfFrame _WAIT_FOR_UPDATE = new WaitForEndOfFrame();
        /// <summary>
        /// Created on the first charge, parented one unit above the owner, and reused by later
        /// charges of this item.
        /// </summary>
        private ParticleSystem trailEffect;

        public ChargeItemAction(
            int effectCooldown, 
            int damage, 
            string alias, 
            int totalAttacks, 
            ItemAnimator.AnimationUnitSetup animationUnitSetup,
            VeldeFen.Highwater.BattleSystem.Units.IUnit owner)
            : base(
                range: 100,
                totalAttacks: totalAttacks,
                animationSetup: animationUnitSetup,
                owner: owner,
                isTemporarily: false,
                isEquiptable: false,
                cooldown: effectCooldown,
                weaponItemType: Inventory.WeaponItemType.None)
        {
            Damage = damage;
            searchType = GridSearchType.BasicWalking;
            // The alias must not be null, because Length is read directly.
            this.alias = alias.Length > 0 ? alias : "Charge";
        }

        public override string Name => alias;

        /// <summary>
        /// Any occupied node is a valid target, friend or foe.
        /// </summary>
        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // Move checks whether the active object is a Prop, so GetActiveObject can hold props;
            // a node that holds only a prop therefore also qualifies.
            var returnValue = node.GetActiveObject() != null;

            
            return returnValue;
        }

        protected override void StartItemAction(IUnit owner, Node node)
        {
            // The owner is cast to Unit without a null check, so a non-Unit owner throws here.
            var unit = owner as Unit;
            unit.GetAnimationController()
                .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
        }

        public override void ApplyEffectsOnHit()
        {
            // The coroutine runs on the owner's agent, so it keeps going after this method
            // returns.
            _owner.GetAgent().StartCoroutine(Move());
        }

        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // The charge starts on AnimationStarted rather than HitTarget, so movement begins with
            // the animation; unsubscribing first stops a second start event from launching another
            // charge.
            if (animationEvent == AnimationEvents.AnimationStarted)
            {
                _owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }

        private IEnumerator Move()
        {
            var unit = _owner as Unit;
            if (unit == null)
            {
                yield break;
            }

            var nodesOnLine = GridSearches.GetNodesOnLine(_owner.currentNode, target, unit.getGrid(), false);
            // The search stops at the first prop counting from the owner's end of the line; props
            // further on are ignored.
            var propNode = nodesOnLine.FirstOrDefault(node => node.GetActiveObject() is Prop);
            // Example: for a line [A, B, P, C] with a prop at P (index 2), the charge stops at B
            // (index 1). A prop at index 0 keeps the owner on its own node. With no prop, the
            // charge stops on the last node of the line, and an empty line also keeps the owner
            // where it is.
            var stoppingNode = propNode != null
                ? (nodesOnLine.IndexOf(propNode) > 0
                    ? nodesOnLine.ElementAt(nodesOnLine.IndexOf(propNode) - 1)
                    : unit.currentNode)
                : (nodesOnLine.Count == 0
                    ? unit.currentNode
                    : nodesOnLine.LastOrDefault());

            // If no stopping node is found, the action reports a finished reaction and ends
            // without moving.
            if (stoppingNode == null)
            {
                OnReactionFinished();
                yield break;
            }
            
            // The second search runs only up to the stopping node, so units beyond a blocking prop
            // are never damaged in passing.
            var unitsOnLine = GridSearches.GetNodesOnLine(_owner.currentNode, stoppingNode, unit.getGrid(), true)
                .Where(node => node.GetActiveObject() is Unit)
                .Select(node => node.GetActiveObject() as Unit).ToList();

            if (trailEffect == null)
            {
                trailEffect = UnityEngine.Object.Instantiate(VisualItemGenerator.Instance.GetParticle("ChargeTrail")).GetComponent<ParticleSystem>();
                if (trailEffect != null)
                {
                    trailEffect.transform.SetParent(unit.transform);
                    trailEffect.transform.localPosition = Vector3.up;
                }
            }

            if (trailEffect != null)
            {
                trailEffect.Play();
            }
            ItemSoundPool.PlaySound("ChargeBison", unit.transform);

            var ownerTransform = unit.transform;
            float speed = 0f;
            while (!GeometryUtils.AreCloseEnough(ownerTransform.position, stoppingNode.WorldPosition))
            {
                // Speed grows by 32 units per second each second and is capped at 16. At about 60
                // fps, the first frame moves at roughly 0.53 units per second, and the cap is
                // reached after half a second.
                speed = Mathf.Clamp(speed + 32f * Time.deltaTime, 0, 16);
                ownerTransform.position = Vector3.MoveTowards(ownerTransform.position, stoppingNode.WorldPosition, speed * Time.deltaTime);
                
                // A unit counts as passed once the owner's position is close enough to its
                // position; removing it from the list means each unit is damaged only once.
                var enemyPassedByNode = unitsOnLine.FirstOrDefault(enemy => GeometryUtils.AreCloseEnough(ownerTransform.position, enemy.WorldPos()));
                if (enemyPassedByNode != null)
                {
                    Debug.Log($"Passing by enemy {enemyPassedByNode.CharacterId}");
                    unitsOnLine.Remove(enemyPassedByNode);
                    animationWaitingSystem.Started();
                    enemyPassedByNode.TakeDamage(Damage, OnReactionFinished);
                }
                yield return _WAIT_FOR_UPDATE;
            }

            // A prop ended the charge, so the owner takes 1 damage. If it survives, it gets a
            // 1-turn stun, and both count as one reaction.
            if (propNode != null)
            {
                animationWaitingSystem.Started();
                unit.TakeDamage(1, () =>
                {
                    if (!unit.IsDead)
                    {
                        ApplyEffect(unit, unit.currentNode, new ActionEffectStun(1));
                    }

                    OnReactionFinished();
                });
                // A unit standing on the stopping node, other than the owner, takes the impact.
                if (stoppingNode.GetActiveObject() is Unit targetUnit && targetUnit != unit)
                {
                    HandleTargetHit(targetUnit);
                }
            }
            else
            {
                //With no prop, hit the enemy at the end
                if (target.GetActiveObject() is Unit targetUnit)
                {
                    HandleTargetHit(targetUnit);
                }
                else
                {
                    // Nothing was hit at the end of the charge, so the reaction is closed right
                    // away.
                    OnReactionFinished();
                }
            }
            if (trailEffect != null)
            {
                trailEffect.Stop();
            }
            
            // The old node is cleared before currentNode changes; doing it afterwards would clear
            // the new node instead.
            unit.currentNode.SetActiveObject(null);
            unit.currentNode = stoppingNode;
            unit.currentNode.SetActiveObject(unit);
            ownerTransform.position = stoppingNode.WorldPosition;

            unit.SetOnNode(stoppingNode);
            unit.PlayGroundSlamEffect();
        }

        /// <summary>
        /// Pushes the target to a free neighbour and deals Damage, or kills the target outright
        /// when no free node is found.
        /// </summary>
        private void HandleTargetHit(Unit targetUnit)
        {
            var pushTargetUnit = GetPushToPosition(targetUnit);
            if (pushTargetUnit != null && pushTargetUnit.GetActiveObject() == null)
            {
                targetUnit.currentNode.SetActiveObject(null);
                targetUnit.currentNode = pushTargetUnit;
                targetUnit.currentNode.SetActiveObject(targetUnit);
                targetUnit.SetOnNode(pushTargetUnit);
                animationWaitingSystem.Started();
                targetUnit.TakeDamage(Damage, OnReactionFinished);
            }
            else
            {
                animationWaitingSystem.Started();
                targetUnit.KillUnit(false, OnReactionFinished);
            }
        }

        /// <summary>
        /// Chooses a node for the push. It tries the neighbour in the direction from the owner to
        /// the target, then the neighbour one index below, then one above, and finally any
        /// neighbour with no unit and no prop. The first three candidates are checked only for
        /// units. A null neighbour also passes those checks and is returned as null, which makes
        /// HandleTargetHit kill the target.
        /// </summary>
        private Node GetPushToPosition(Unit targetUnit)
        {
            int indexAdvanced = Utils.ActionPullTargetFinderUtils.DirectionTargetNode(_owner.currentNode, targetUnit.currentNode);
            var targetNode = targetUnit.currentNode.NeighboursAll[indexAdvanced];
            if (targetNode?.GetActiveObject() == null)
            {
                return targetNode;
            }

            // Wraps index 0 to the array length so that the next step takes the last neighbour.
            // Example: with 8 neighbours and direction 0, the candidates are 0, then 7, then 1.
            if (indexAdvanced == 0)
            {
                indexAdvanced = targetUnit.currentNode.NeighboursAll.Length;
            }
            
            targetNode = targetUnit.currentNode.NeighboursAll[indexAdvanced - 1];
            if (targetNode?.GetActiveObject() == null)
            {
                return targetNode;
            }

            // Undoes the wrap so that the +1 step lands on index 1 and not past the end.
            if (indexAdvanced == targetUnit.currentNode.NeighboursAll.Length)
            {
                indexAdvanced = 0;
            }
            
            targetNode = targetUnit.currentNode.NeighboursAll[(indexAdvanced + 1) % targetUnit.currentNode.NeighboursAll.Length];
            if (targetNode?.GetActiveObject() == null)
            {
                return targetNode;
            }

            targetNode = targetUnit.currentNode.NeighboursAll.FirstOrDefault(n => n != null && n.GetActiveObject() == null && n.ActivePropObject == null);
            return targetNode;
        }
    }
}
