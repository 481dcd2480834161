/*
 * The base for props that act on a set of named tiles around their node. Activate first triggers
 * any DestroyableTileSwitch in the scene. It then either plays the owner's fist animation and
 * waits for its HitTarget event or, when there is no owner, applies the effect at once.
 * ApplyEffectsOnHit sets the attacker on every occupant. It then hands the tiles to a
 * MultipleTileVisualProp if one exists, or otherwise deals lethal damage to each Unit on them.
 * Both paths end in OnVisualPropFinish, which hides the prop and invokes onFinished.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.VisualProps;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    [Serializable]
    public abstract class MultipleTileProp : Prop, IActivate
    {
        private Action onFinished;
        /// <summary>
        /// Set only by PullProp and consumed once in ApplyEffectsOnHit.
        /// </summary>
        private Action _onReturnHook;
        private IUnit owner;

        public System.Action OnPickedUp { get; set; }

        public Node CurrentNode => currentNode;
        public bool CanShareSpace => false;
        public bool ApplyOnActivate => false;
        public int Damage => 0;

        /// <summary>
        /// Names resolved by GridSearches.GetNodesByName relative to currentNode. SetKillerTiles
        /// replaces them.
        /// </summary>
        [SerializeField] protected string[] nodeNames;
        private MultipleTileVisualProp multipleTileVisualProp;

        public IUnit Owner { get => owner; set => owner = value; }

        protected abstract List<string> GetActivatorIdTypes();

        public void Activate(Node node, Node ownerNode, Action onFinished)
        {
            DestroyableTileSwitch worldSwitch = FindObjectOfType<DestroyableTileSwitch>();
            if (worldSwitch != null)
            {
                worldSwitch.Activate();
            }

            
            // The visual prop is looked up once and cached. A scene without one falls back to the
            // direct kill path.
            if (multipleTileVisualProp == null) 
            {
                multipleTileVisualProp = FindObjectOfType<MultipleTileVisualProp>();
            }
            this.onFinished = onFinished;
            if (owner != null)
            {
                // Attacker is set before the hit so that ApplyEffectsOnHit can pass it on to each
                // occupant.
                Attacker = owner;
                owner.RemoveCurrentAttackAction(() =>
                {
                    owner.GetAnimationController().
                        OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.Fist));
                    owner.GetAnimationController().HitActionDefault();
                    owner.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
                });
            }
            else
            {
                ApplyEffectsOnHit();
            }
        }

        public void PullProp(Node node, Node ownerNode, Action onFinished, Action returnHook)
        {
            _onReturnHook = returnHook;
            Activate(node, ownerNode, onFinished);
        }

        private void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            // Unsubscribes on the first event of any type. Only HitTarget goes on to the effects.
            owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
            if (animationEvent == AnimationEvents.HitTarget)
            {
                ApplyEffectsOnHit();
                DisableGlowingEffect();
            }
        }

        protected virtual void ApplyEffectsOnHit()
        {
            bool attackedActor = false;
            List<Node> nodesByName = GridSearches.GetNodesByName(currentNode, nodeNames.ToList());

            nodesByName.ForEach((dn) =>
            {
                IActiveObject ao = dn.GetActiveObject();
                if (ao != null)
                {
                    ao.Attacker = Attacker;
                }
            });

            // The return hook runs before any damage or visuals. It is then cleared so that a
            // later Activate without PullProp does not call it again.
            _onReturnHook?.Invoke();
            _onReturnHook = null;

            if (multipleTileVisualProp != null)
            {
                multipleTileVisualProp.Activate(nodesByName, OnVisualPropFinish);
                return;
            }

            // For example, two units on the named tiles start the counter at 2. The first death
            // callback drops it to 1 and the second drops it to 0, which calls OnVisualPropFinish
            // exactly once.
            int pendingUnits = nodesByName.Count(x => x.GetActiveObject() is Unit);
            nodesByName.ForEach((n) =>
            {
                Unit unit = n.GetActiveObject() as Unit;
                if (unit != null)
                {
                    unit.Attacker = Attacker;
                    // Int32.MaxValue damage ensures death whatever the health; the finish callback
                    // runs once the last killed unit is done.
                    unit.TakeDamage(Int32.MaxValue, () =>
                    {
                        if (--pendingUnits == 0)
                        {
                            OnVisualPropFinish();
                        }
                    }, false);
                    attackedActor = true;
                }

                // Tile disabling applies to every named node, occupied or not. It is off unless a
                // subclass overrides DisableTile.
                if (DisableTile)
                {
                    n.TileCharacteristics.disabled = true;
                    n.GridTile.SetMeshEnabled(false);
                }
            });
            // With no Unit on any of the tiles, no damage callback will come, so the finish runs
            // directly.
            if (!attackedActor)
            {
                OnVisualPropFinish();
            }
        }

        private void OnVisualPropFinish()
        {
            gameObject.SetActive(false);
            currentNode.ActivePropObject = null;

            // With an owner, onFinished is invoked only while that unit is alive, and the unit is
            // then deselected.
            if (owner != null)
            {
                var unit = owner as Unit;
                if (!unit.IsDead)
                {
                    onFinished?.Invoke();
                    unit.SetSelected(false);
                }
            }
            else
            {
                onFinished?.Invoke();
            }
        }

        protected virtual bool DisableTile => false;

        public List<string> ActivatorsIdTypes => GetActivatorIdTypes();
        public bool IsPossibleToMove(Node node)
        {
            return true;
        }

        public virtual List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return new List<TilePropsUi>();
        }

        public void SetKillerTiles(string[] nodes)
        {
            nodeNames = nodes;
        }
    }
}
