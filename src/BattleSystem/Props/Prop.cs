/*
 * Provides the base component for grid props. It keeps the prop's node, team, hacked and attacker
 * state, its targetable flag, its glow object and its visual model. SetStartPosition registers the
 * prop on a node and records the parent that SetOnNodePosition later restores. Most virtual
 * members default to doing nothing, returning zero or finishing at once, so subclasses override
 * only what they need. Shared helpers compute fall damage, apply action effects, spawn ground-slam
 * particles and swap models, and mouse clicks on the prop are passed to its node's grid tile.
 */
using System;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public abstract class Prop : MonoBehaviour, IProp, IActiveObject
    {
        [SerializeField]
        protected GameObject glowingEffect;
        [SerializeField]
        protected GameObject model;
        /// <summary>
        /// The backing field is serialized, so the node can be set in the inspector as well as by
        /// Initialise, SetStartPosition or SetOnNodePosition.
        /// </summary>
        [field:SerializeField]
        public Node currentNode { get; set; }
        
        public event Action<IActiveObject> OnDestroyed;
        
        public virtual bool IsTargetable => isTargetable;
        public int TeamID { get; set; }
        public bool IsHacked { get; set; }
        public virtual Transform HookPosition => this.transform;
        public IUnit Attacker { get; set; }
        
        /// <summary>
        /// False until SetTargetable is called, so props start untargetable unless a subclass
        /// overrides IsTargetable.
        /// </summary>
        protected bool isTargetable;

        protected Transform originalParent;
        
        public virtual void Initialise(Node node)
        {
            currentNode = node;
        }

        /// <summary>
        /// Only a Unit whose current activate action is a ShieldProp counts as not an enemy; every
        /// other object, props included, is treated as an enemy.
        /// </summary>
        public bool IsEnemyTo(IActiveObject activeObject)
        {
            if (activeObject is Unit && (activeObject as Unit).GetCurrentActivateAction is ShieldProp)
            {
                return false;
            }
            
            return true;
        }

        public virtual void SetStartPosition(Node node)
        {
            currentNode = node;
            node.SetActiveObject(this);
            // Records the scene parent so SetOnNodePosition can move the prop back there after it
            // has been parented to a unit; if this never runs, the parent restored is null and the
            // prop goes to the scene root.
            originalParent = transform.parent;
            EnableGlowingEffect();
        }

        public Vector3 WorldPos()
        {
            return this.transform.position;
        }

        public virtual void SetTargetable(bool isTargetable)
        {
            this.isTargetable = isTargetable;
        }

        public virtual int GetHealthPoints()
        {
            return 0;
        }

        public virtual int GetInitialHealthPoints()
        {
            return 0;
        }

        /// <summary>
        /// By default there is no preparation, so the callback runs at once.
        /// </summary>
        public virtual void PrepareObjectForExecuteAction(IUnit owner, Node node, Action onFinish)
        {
            onFinish?.Invoke();
        }

        public virtual void ResetProp(Node node)
        {
            SetOnNodePosition(node);
            node.SetActiveObject(this);
        }

        /// <summary>
        /// Undoes being carried: restores the original parent, moves onto the node, clears rotation
        /// and updates currentNode.
        /// </summary>
        protected void SetOnNodePosition(Node node)
        {
            var thisTransform = transform;
            thisTransform.parent = originalParent;
            thisTransform.position = node.WorldPosition;
            thisTransform.localEulerAngles = Vector3.zero;
            currentNode = node;
            EnableGlowingEffect();
        }

        /// <summary>
        /// Clicks on the prop's collider are passed to the tile under it, which requires
        /// currentNode to be set.
        /// </summary>
        private void OnMouseDown()
        {
            currentNode.GridTile.OnMouseDown();
        }
        
        private void OnMouseUp()
        {
            currentNode.GridTile.OnMouseUp();
        }

        public virtual BuffID GetBuffID()
        {
            return BuffID.None;
        }

        public virtual void ActivateInstantly(Node node, Node node2, Action onFinished)
        {
            onFinished?.Invoke();
        }

        /// <summary>
        /// Damage is the level difference plus one, and it applies only if a Unit stands on the
        /// target node; for example levels 3 and 1 give 3 damage and a one-turn stun, and equal
        /// levels give 0 with no stun.
        /// </summary>
        protected int GetFallDamage(Node initialNode, Node targetNode)
        {
            var fallDamage = 0;
            var targetUnit = targetNode.GetActiveObject() as Units.Unit;
            if (targetUnit == null)
            {
                return fallDamage;
            }
            
            fallDamage = Math.Abs(initialNode.tileLevel - targetNode.tileLevel);
            
            if (fallDamage <= 0)
            {
                return fallDamage;
            }

            fallDamage++;
            
            ApplyEffect(targetUnit, targetNode, new ActionEffectStun(1));
            
            return fallDamage;
        }

        protected void ApplyEffect(IUnit owner, Node node, ActionEffect effect)
        {
            // Effects flagged to run on apply are executed right away on the owner, and are also
            // attached to the target when they have a duration; any other effect is only attached.
            if (effect.ShouldPreformOnApply())
            {
                owner?.TryToExecuteEffect(effect, ActionEffectExecutionTime.INSTANT, owner, node);
                if (effect.IsInstantWithDuration())
                {
                    effect.ApplyToTarget(owner, node);
                }
            }
            else
            {
                effect.ApplyToTarget(owner, node);
            }
        }

        protected void SetPropDestroyed()
        {
            OnDestroyed?.Invoke(this);
        }

        protected void PlayGroundSlam(bool damage, Transform parent)
        {
            // Looks up "GroundSlamDamage" when damage is true and "GroundSlam" otherwise; if the
            // lookup returns null, nothing is spawned.
            var visual = VisualItemGenerator.Instance.GetParticle("GroundSlam" + (damage ? "Damage":""));
            
            if(visual!=null)
            {
                var vfx = Instantiate(visual, parent);
                vfx.transform.localPosition = Vector3.zero;
                vfx.transform.eulerAngles = Vector3.zero;
            }
        }

        /// <summary>
        /// The old model is only deactivated, not destroyed, and the copy takes its parent, local
        /// position and local rotation; a null on either side leaves the model unchanged.
        /// </summary>
        public void SetModel(GameObject newModel)
        {
            if (model != null && newModel != null)
            {
                var newModelInstance = Instantiate(newModel, model.transform.parent);
                newModelInstance.transform.localPosition = model.transform.localPosition;
                newModelInstance.transform.localEulerAngles = model.transform.localEulerAngles;
                model.gameObject.SetActive(false);
                model = newModelInstance;
            }
        }

        protected void EnableGlowingEffect()
        {
            if (glowingEffect != null)
            {
                glowingEffect.SetActive(false);
            }
        }

        /// <summary>
        /// The glow object is optional, so it is null-checked.
        /// </summary>
        protected void DisableGlowingEffect()
        {
            if (glowingEffect != null)
            {
                glowingEffect.SetActive(false);
            }
        }
    }
}
