/*
 * Two ranged item actions that hurl an object along a parabola and set fire where it lands. The
 * fireball launches its bullet on the hit event. It then damages the target unit and the nodes
 * collected by GetAffectedNodes, which must run first because it fills the shared affectedNodes
 * list. The flaming barrel either flies its carried prop to the target or, when PutDownProp has
 * set the dropping flag, places it back down. Both actions pair each damage call with an
 * animationWaitingSystem.Started call and finish through CheckFinish once the reactions report
 * back, or finish at once when nothing was hit.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Utils;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class FireballItemAttack : RangeItemAction
    {
        /// <summary>
        /// Filled by GetAffectedNodes and read by OnFireballHit, so the preview for the current
        /// target must be computed before the bullet lands.
        /// </summary>
        private System.Collections.Generic.List<Node> affectedNodes;
        /// <summary>
        /// Where the bullet sat before launch; OnFireballHit puts it back under this parent at this
        /// local position so it can be thrown again.
        /// </summary>
        private Transform bulletOriginalParent;
        private Vector3 originalLocalPos;

        public FireballItemAttack(int range, int cooldown, string alias, int damage, IUnit owner, int totalAttacks,
            AnimationUnitSetup animationUnitSetup, Inventory.WeaponItemType weaponItemType, bool isTemporarily = false,
            GameObject prop = null) : base(range, alias, damage, owner, totalAttacks, animationUnitSetup,
            weaponItemType, isTemporarily, prop, cooldown)
        {
            // An empty alias falls back to the default display name.
            this.alias = alias.Length > 0 ? alias : "Fireball";
        }

        /// <summary>
        /// Only plays the item's animation; the bullet leaves later, from ApplyEffectsOnHit.
        /// </summary>
        protected override void StartItemAction(IUnit owner, Node nodeTarget)
        {
            var unit = (Unit)owner;
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
        }

        public override void ApplyEffectsOnHit()
        {
            // The parent and local position are saved before the bullet is detached, so the flight
            // runs in world space and can be undone on impact.
            originalLocalPos = visualItem.GetBullet().localPosition;
            bulletOriginalParent = visualItem.GetBullet().parent;

            visualItem.GetBullet().gameObject.SetActive(true);
            visualItem.GetBullet().SetParent(null);

            (_owner as Unit).StartCoroutine(MoveBullet(visualItem.GetBullet(), target.WorldPosition, OnFireballHit));
        }

        /// <summary>
        /// Moves the transform along a parabola, with 1 as the arc parameter, over a fixed 0.4
        /// seconds and then calls onFinish. Progress is t / 0.4, so at t = 0.2 the bullet is
        /// halfway along the arc.
        /// </summary>
        private IEnumerator MoveBullet(Transform transform, Vector3 targetPos, Action onFinish)
        {
            var startPos = transform.position;
            var t = 0f;
            var animTime = 0.4f;
            while (t <= animTime)
            {
                transform.position = GeometryUtils.ParabolaLerp(startPos, targetPos, 1f, t / animTime);
                yield return new WaitForEndOfFrame();

                t += Time.deltaTime;
            }
            onFinish?.Invoke();
        }

        private void OnFireballHit()
        {
            // The bullet is hidden and restored before any damage is dealt, so it is ready for the
            // next use.
            visualItem.GetBullet().gameObject.SetActive(false);
            visualItem.GetBullet().SetParent(bulletOriginalParent);
            visualItem.GetBullet().localPosition = originalLocalPos;

            var reactionNeeded = false;
            var wasKilled = false;

            // The main target takes half-covered damage with no luck roll. Its kill is predicted
            // by comparing its health with the damage before the damage is applied.
            if (target.GetActiveObject() is Unit unit)
            {
                var dmg = GetCalculatedHalfCoveredDamage(_owner.currentNode, target);
                reactionNeeded = true;
                // Each Started here is matched by the OnReactionFinished callback passed to
                // TakeDamage, and CheckFinish waits on these.
                animationWaitingSystem.Started();
                wasKilled = unit.GetHealthPoints() <= dmg;

                unit.TakeDamage(dmg, OnReactionFinished);
                ApplyEffect(_owner, target, new ActionEffectSetOnFire(1, propObj, 1));
            }

            // Splash nodes may hold any IAttackable. Only units get the hit effect and fire, and
            // only units count toward the kill check, which uses the damage after luck has changed
            // it.
            foreach (var node in affectedNodes)
            {
                if (node.GetActiveObject() is IAttackable attackable)
                {
                    var dmg = GetCalculatedHalfCoveredDamage(_owner.currentNode, node);
                    SetLucky(ref dmg, node);
                    reactionNeeded = true;
                    animationWaitingSystem.Started();

                    if (attackable is Unit nextUnit)
                    {
                        ShowEffect(EffectId.HIT_FIRE, nextUnit.transform, (_owner as Unit)?.transform);
                        ApplyEffect(_owner, node, new ActionEffectSetOnFire(1, propObj, 1));
                        // Once one kill is predicted the flag stays true, so Bloodlust is
                        // activated at most once per throw.
                        if (!wasKilled)
                        {
                            wasKilled = nextUnit.GetHealthPoints() <= dmg;
                        }
                    }
                    attackable.TakeDamage(dmg, OnReactionFinished);
                }
            }

            var bloodlust = _owner.GetTraitByType<Traits.Bloodlust>() as Traits.Bloodlust;
            if (wasKilled && bloodlust != null)
            {
                bloodlust.Activate();
            }

            // The thrower's own node is set on fire on every impact, whether or not anything was
            // damaged.
            ApplyEffect(_owner, _owner.currentNode, new ActionEffectSetOnFire(1, propObj, 1));
            // With no damage dealt, no reaction will call back, so the action must finish here.
            if (!reactionNeeded)
            {
                onActionFinished?.Invoke();
            }
        }

        public override System.Collections.Generic.List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            var buffs = base.GetAttackBuffs(targetUnit);

            // A null target also gets Stun, because the null-conditional comparison is then true.
            if (targetUnit?.GetTraitByType<Traits.StunImmunity>() == null)
            {
                buffs.Add(BuffID.Stun);
            }

            return buffs;
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            // Any tile except the owner's own is valid.
            var result = node != owner.currentNode;


            return result;
        }

        public override System.Collections.Generic.List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            // Finds which of the origin's eight neighbours is the target; a target that is not
            // adjacent leaves index 0.
            var directionIndex = 0;

            for (int i = 0; i < 8; ++i)
            {
                if (originNode.NeighboursAll[i]?.Equals(targetNode) == true)
                {
                    directionIndex = i;
                }
            }

            var targetPos = grid.FindNodeIndex(targetNode);

            affectedNodes = new System.Collections.Generic.List<Node>();

            System.Collections.Generic.List<DamageInfo> dmgInfo = new System.Collections.Generic.List<DamageInfo>();

            // Arriba
            var node = grid.GetNode(targetPos.Item1, targetPos.Item2, directionIndex);
            // The flanking directions are the neighbours of directionIndex on an eight-way ring,
            // with wrapping: for index 0 the left is 7 and the right is 1, and for index 7 the
            // right wraps to 0.
            var realValue = directionIndex - 1;
            if (realValue < 0) realValue += 8;
            realValue %= 8;

            // Each node is taken from the target's grid position in one direction; a null result
            // is skipped.
            if (node != null) dmgInfo.Add(GetDamageInfo(originNode, node));

            // Izquierda
            node = grid.GetNode(targetPos.Item1, targetPos.Item2, realValue);
            if (node != null) dmgInfo.Add(GetDamageInfo(originNode, node));

            realValue = directionIndex + 1;
            realValue %= 8;

            // Derecha
            node = grid.GetNode(targetPos.Item1, targetPos.Item2, realValue);
            if (node != null) dmgInfo.Add(GetDamageInfo(originNode, node));

            // The same nodes are cached for OnFireballHit.
            foreach (var item in dmgInfo)
            {
                affectedNodes.Add(item.Node);
            }

            return dmgInfo;
        }

        /// <summary>
        /// Builds one preview entry from the node's occupant, its damage from GetCalculatedDamage
        /// and the buffs it would receive.
        /// </summary>
        private DamageInfo GetDamageInfo(Node originNode, Node newNode)
        {
            return new DamageInfo(newNode.GetActiveObject() as IAttackable, newNode,
                    GetCalculatedDamage(originNode, _owner, newNode.GetActiveObject() as IAttackable, true),
                    GetAttackBuffs(newNode.GetActiveObject() as IUnit));
        }

        public Node GetOriginNode() => _owner.currentNode;
        public override bool CanBeExecutedOnEmptyTile(Node node) => node != _owner.currentNode;

        /// <summary>
        /// Called as reactions finish; the action ends once animationWaitingSystem reports that the
        /// started reactions are done.
        /// </summary>
        protected override void CheckFinish()
        {
            if (animationWaitingSystem.IsFinished)
            {
                onActionFinished?.Invoke();
            }
        }
    }

    public class FlamingBarrelRangeAttack : RangeItemAction
    {
        /// <summary>
        /// Flight speed in world units per second; the throw time is distance divided by this, so a
        /// 6-unit throw takes 0.5 seconds.
        /// </summary>
        protected const float MOVE_OBJECT_SPEED = 12f;
        /// <summary>
        /// True from PutDownProp until the put-down animation finishes. While it is set, attackable
        /// targets and empty tiles cannot be chosen.
        /// </summary>
        private bool dropingItem;
        /// <summary>
        /// Callback passed to PutDownProp and invoked once the put-down animation completes.
        /// </summary>
        private Action OnDropItemFinish;

        public FlamingBarrelRangeAttack(GameObject flamingBarrel, int range, string alias, int damage, IUnit owner,
            int totalAttacks, AnimationUnitSetup animationUnitSetup, bool isTemporarily = false)
            : base(range, alias, damage, owner, totalAttacks, animationUnitSetup,
                   Inventory.WeaponItemType.None, isTemporarily, flamingBarrel)
        {
        }

        public void OverrideVisualItemObject(VisuaItemObject visuaItemObject)
        {
            visualItem = visuaItemObject;
        }

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            var activeObject = node.GetActiveObject();
            // An attackable occupant is valid while the barrel is not being put down. For a non-AI
            // owner, a multi-tile or flammable pile prop on a dry tile of level zero or above is
            // also valid, and that branch does not check the dropping flag.
            return (!dropingItem && activeObject != null && activeObject is IAttackable)
                || ((activeObject is MultipleTileProp || activeObject is FlammablePileProp) 
                && !(owner is AIUnit) && node.tileLevel >= 0 && !node.TileCharacteristics.flooded);
        }

        public override System.Collections.Generic.List<BuffID> GetAttackBuffs(IUnit targetUnit)
        {
            var buffs = base.GetAttackBuffs(targetUnit);
            buffs.Add(BuffID.Fire);
            return buffs;
        }

        private IEnumerator TravelToPosition()
        {
            // The prop is unparented so it flies in world space, and the owner's basic animations
            // are restored as it leaves the hands.
            propObj.transform.SetParent(null);
            ((Unit)_owner).LoadBasicAnimations();
            Vector3 startPos = propObj.transform.position;
            Vector3 endPos = target.WorldPosition + Vector3.up;
            // The barrel lands one unit above the target node, on a parabola with 1.5 as the arc
            // parameter.
            var animTime = Vector3.Distance(startPos, endPos) / MOVE_OBJECT_SPEED;
            var t = 0f;

            while (t < animTime)
            {
                propObj.transform.position = GeometryUtils.ParabolaLerp(startPos, endPos, 1.5f, t / animTime);
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            ItemSoundPool.PlaySound("BarrelHit", propObj.transform);

            // Hitting a flammable pile takes its own path, igniting the pile instead of running
            // the barrel's damage and explosion.
            if (target.GetActiveObject() is FlammablePileProp flammablePileProp)
            {
                ActionOnFlammablePileProp(flammablePileProp);
                yield break;
            }

            // A stink cloud on the target explodes, and the normal barrel damage still follows.
            if (target.ActivePropObject is StinkCloud stinkCloud)
            {
                stinkCloud.Explode();
            }

            SetHitByBarrel();
            propObj.SetActive(false);
            if (propObj.TryGetComponent(out FlamingBarrelProp barrelProp))
            {
                barrelProp.ExplodeAtNode(target);
            }
        }

        private void SetHitByBarrel()
        {
            // Counts damage calls so the action can finish at once if none were made, which
            // includes the case where the prop has no FlamingBarrelProp.
            int count = 0;
            // The waiting counter is reset before this hit registers its own Started calls.
            animationWaitingSystem.SetInitial(0);

            if (propObj.TryGetComponent(out FlamingBarrelProp barrelProp))
            {
                var nodesOnFire = new System.Collections.Generic.List<Node>() { target };
                target.Neighbours.Where(n => n != null).ToList().ForEach(n => { nodesOnFire.Add(n); });

                nodesOnFire.ForEach(n =>
                {
                    if (n.GetActiveObject() is IAttackable attackable)
                    {
                        int dmg = Damage;
                        // Luck is rolled against the target node for every node. The target's
                        // occupant takes the full result and neighbours take one less, so with
                        // Damage 4 and no luck change the target takes 4 and each neighbour takes
                        // 3.
                        SetLucky(ref dmg, target);

                        if (target.GetActiveObject() == attackable)
                        {
                            animationWaitingSystem.Started();
                            attackable.TakeDamage(dmg, OnReactionFinished);
                            count++;
                        }
                        else
                        {
                            animationWaitingSystem.Started();
                            attackable.TakeDamage(dmg - 1, OnReactionFinished);
                            count++;
                        }
                    }
                    // Every node in the blast gets fire from the barrel's template, whether it is
                    // occupied or not.
                    ApplyEffect(_owner, n, new ActionEffectSetOnFire(1, barrelProp.fireTemplate, 1));
                });
            }

            if (count == 0)
                onActionFinished?.Invoke();
        }

        /// <summary>
        /// Overridden with an empty body, so the end of the hit animation does not finish the
        /// action. Completion comes from the reaction callbacks through CheckFinish, or from the
        /// zero-count check.
        /// </summary>
        protected override void OnHitAnimationFinished()
        {
        }

        private void ActionOnFlammablePileProp(FlammablePileProp flammablePileProp)
        {
            // The wait counter is reset before the fire registers one Started per hit.
            animationWaitingSystem.SetInitial(0);
            visualItem?.GetComponent<VisuaItemObject>().Reset();
            if (target.GetActiveObject() != null)
            {
                var nodesOnFire = new System.Collections.Generic.List<Node>() { target };
                target.Neighbours.Where(n => n != null).ToList().ForEach(n => { nodesOnFire.Add(n); });
                nodesOnFire.ForEach(n =>
                {
                    // Fire uses the pile's template and turn count, and the damage is the pile's
                    // own, not the barrel's.
                    ApplyEffect(_owner, n, new ActionEffectSetOnFire(1, flammablePileProp.fireTemplate, flammablePileProp.Turns));
                    if (n.GetActiveObject() is IAttackable attackable)
                    {
                        animationWaitingSystem.Started();
                        // Each hit reports back through OnReactionFinished to match its Started
                        // call.
                        attackable.TakeDamage(flammablePileProp.Damage, OnReactionFinished);
                    }

                });
            }

            // The barrel is hidden after igniting the pile; unlike a direct hit, no
            // FlamingBarrelProp explosion is played.
            propObj.SetActive(false);
        }

        /// <summary>
        /// Overridden with an empty body, so selection changes trigger nothing for this item.
        /// </summary>
        public override void SetSelected(Unit owner, bool isSelected)
        {
        }

        public override bool CanBeExecutedOnEmptyTile(Node node)
        {
            // A throw at a tile without a target needs a dry tile of level zero or above that is
            // empty or holds a flammable pile, and it is refused while a put-down is running.
            return !dropingItem && (node.tileLevel >= 0 && !node.TileCharacteristics.flooded
                && (node.GetActiveObject() is FlammablePileProp || node.GetActiveObject() == null));
        }

        public override bool ClearOnSelectionChange() => true;
        public override bool IsPropAction() => true;

        public override void PutDownProp(Action onFinish)
        {
            // Does nothing while a put-down is already running, or if the prop has no Prop
            // component. The flag is set first, so repeated calls do nothing.
            if (!dropingItem && propObj.TryGetComponent(out Prop prop))
            {
                dropingItem = true;
                _owner.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PutDownBarrel));
                ((Unit)_owner).CheckIsAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT, OnPutDownBarrelFinished);

                _owner.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                _owner.GetAnimationController().HitActionDefault();
                OnDropItemFinish = onFinish;
            }
        }

        /// <summary>
        /// The same hit event serves both uses. While putting down, the barrel returns to its
        /// original node; otherwise the throw coroutine starts and its sound plays.
        /// </summary>
        public override void ApplyEffectsOnHit()
        {
            if (dropingItem)
            {
                if (propObj.TryGetComponent(out FlamingBarrelProp barrelProp))
                {
                    barrelProp.SetOnOriginalNode();
                }
                ((Unit)_owner).LoadBasicAnimations();
            }
            else
            {
                (_owner as Unit).StartCoroutine(TravelToPosition());

                ItemSoundPool.PlaySound("ThrowBarrel", propObj.transform);
            }
        }

        /// <summary>
        /// The flag is cleared before the callback runs, so the item can be used again from inside
        /// the callback.
        /// </summary>
        private void OnPutDownBarrelFinished()
        {
            dropingItem = false;
            OnDropItemFinish?.Invoke();
        }

        /// <summary>
        /// The preview mirrors SetHitByBarrel: full Damage on the target and Damage minus 1 on each
        /// neighbour. The buffs on every entry are computed for the target's unit.
        /// </summary>
        public override System.Collections.Generic.List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            var nodesOnFire = new System.Collections.Generic.List<DamageInfo>
            {
                new DamageInfo(targetNode.GetActiveObject() as IAttackable, targetNode, Damage, GetAttackBuffs(targetNode.GetActiveObject() as Unit))
            };
            targetNode.Neighbours.ToList().ForEach(n => { nodesOnFire.Add(new DamageInfo(n?.GetActiveObject() as IAttackable, n, Damage - 1, GetAttackBuffs(targetNode.GetActiveObject() as Unit))); });

            return nodesOnFire;
        }

        /// <summary>
        /// Ends the throw once animationWaitingSystem reports that the reactions are done.
        /// </summary>
        protected override void CheckFinish()
        {
            if (animationWaitingSystem.IsFinished)
            {
                onActionFinished?.Invoke();
            }
        }
    }
}
