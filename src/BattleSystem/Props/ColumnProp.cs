/*
 * A column that a Strong unit pushes over so it falls in a straight line and destroys the tiles it
 * lands on. The push plays on the unit, and its HitTarget event starts the column's fall animation
 * and ApplyEffectsOnHit, which runs Move and then ActionOnNodes over up to range nodes.
 * DestroyNode sinks what stands on destructible nodes, deals int.MaxValue damage to units and
 * destroys each tile. If no unit was hit, FinishAction reports completion; otherwise the column is
 * removed without it, and OnReactionFinished reports completion through the waiting system.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    using Core;
    using Grid;
    using System.Collections;

    public class ColumnProp : Prop, IActivate
    {
        public List<string> ActivatorsIdTypes => new () { ACTIVATOR_ID };
        
        public Node CurrentNode => currentNode;
        public int Damage => damage;
        public bool CanShareSpace => false;
        public bool ApplyOnActivate => false;
        public System.Action OnPickedUp { get; set; }

        public const string ACTIVATOR_ID = "Push Column";

        [SerializeField] private int damage;
        [SerializeField] protected GameObject particlePrefab;
        
        /// <summary>
        /// This is the index into Node.Neighbours for the fall, taken from the pushing unit toward
        /// the column, and it is shared by activation, movement and preview.
        /// </summary>
        protected int direction;
        private Node startNode;
        protected System.Action onFinished;
        private IActiveObject owner;

        [SerializeField] private Animator animator;
        public static readonly int FALL_DIRECTION = Animator.StringToHash("FallDirection");
        [SerializeField] protected AnimationEventReceiver animationEventReceiver;

        /// <summary>
        /// The waiting system is started once per damaged unit and finished by OnReactionFinished;
        /// CheckFinish reads its state.
        /// </summary>
        protected AnimationWaitingSystem animationWaitingSystem = new AnimationWaitingSystem();
        /// <summary>
        /// These are the nodes the column spans, set when Move starts; affectedNodeIndex walks them
        /// on column animation events.
        /// </summary>
        protected List<Node> affectedNodesAnim;
        protected int affectedNodeIndex;
        [SerializeField] protected int range;

        public virtual void Activate(Node node, Node ownerNode, System.Action onFinished)
        {
            // The unit's node is kept so its animation event can be unsubscribed later, so the
            // unit must still be there when the hit event arrives.
            startNode = node;
            this.onFinished = onFinished;
            direction = ActionPullTargetFinderUtils.DirectionTargetNode(node, currentNode);
            owner = ownerNode?.GetActiveObject();
            (node.GetActiveObject() as Unit).RemoveCurrentAttackAction(() =>
            {
                (node.GetActiveObject() as IUnit).GetAnimationController().OverrideAnimation(BattleItems.ItemAnimator.ItemAnimatorController.Instance.GetAnimation(BattleItems.ItemAnimator.AnimationClipType.PushShelf));
                (node.GetActiveObject() as IUnit).GetAnimationController().HitActionDefault();
                (node.GetActiveObject() as IUnit).GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
            });
        }

        /// <summary>
        /// This does the same setup without the unit's push animation: the fall and tile effects
        /// start at once, and no column animation events are listened for.
        /// </summary>
        public override void ActivateInstantly(Node node, Node node2, System.Action onFinished)
        {
            startNode = node;
            this.onFinished = onFinished;
            direction = ActionPullTargetFinderUtils.DirectionTargetNode(node, currentNode);
            animator.SetInteger(FALL_DIRECTION, direction);
            animator.enabled = true;
            ApplyEffectsOnHit();
        }

        private void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                (startNode.GetActiveObject() as IUnit).GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;

                if (animator != null)
                {
                    // FallDirection is set before the animator is enabled, so the animator starts
                    // with the push direction already in place.
                    animator.SetInteger(FALL_DIRECTION, direction);
                    animator.enabled = true;

                    if (animationEventReceiver != null)
                    {
                        // The index is reset before subscribing, so counting restarts at the first
                        // affected node.
                        affectedNodeIndex = 0;
                        animationEventReceiver.AnimationEvent += OnColumnAnimationEventReceived;
                    }
                }

                ApplyEffectsOnHit();
                DisableGlowingEffect();
            }
        }

        protected virtual void OnColumnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {                
                // The base version counts one affected node per hit event and unsubscribes after
                // the last one.
                affectedNodeIndex++;
                if (affectedNodeIndex >= affectedNodesAnim.Count)
                {
                    animationEventReceiver.AnimationEvent -= OnColumnAnimationEventReceived;
                }
            }
        }

        /// <summary>
        /// This path is used when a unit was hit: the column is removed, but onFinished is left to
        /// OnReactionFinished.
        /// </summary>
        private IEnumerator FinishWithoutCallback(float wait)
        {
            yield return new WaitForSeconds(wait);
            currentNode.SetActiveObject(null);
            Destroy(gameObject);
        }

        protected virtual IEnumerator FinishAction(float wait)
        {
            yield return new WaitForSeconds(wait);
            currentNode.SetActiveObject(null);
            Destroy(gameObject);
            onFinished.Invoke();
        }

        private void ApplyEffectsOnHit()
        {
            // Only the first step is validated; if it fails, Move is not started.
            Node nextNode = currentNode.Neighbours[direction];
            if (CanMoveFromNode(nextNode, currentNode))
            {
                StartCoroutine(Move(nextNode));
            }
        }

        IEnumerator Move(Node goToNode)
        {
            Node goalNode = currentNode;
            List<Node> nodes = new List<Node>();
            // The loop walks up to range nodes and stops only at the grid edge, so range 3 with
            // one neighbour before the edge yields a single node. Passability and level are not
            // checked here.
            for (int i = 0; i < range; i++)
            {
                if (goalNode.Neighbours[direction] == null) break;
                goToNode = goalNode.Neighbours[direction];

                goalNode = goToNode;
                nodes.Add(goalNode);
            }

            // This is assigned before the first yield, so it is already set when ApplyEffectsOnHit
            // returns.
            affectedNodesAnim = nodes;
            PlayColumnPropSound();
            yield return StartCoroutine(ActionOnNodes(nodes));
        }

        protected virtual IEnumerator ActionOnNodes(List<Node> nodes)
        {
            bool attackedActor = false;
            // The coroutine waits one second before touching any tile, and each node then follows
            // 0.05 seconds after the previous one.
            yield return new WaitForSeconds(1F);
            if (nodes.Find(p => p.IsDestructable()) != null)
            {
                PlayColumnPropSoundWithWoodTiles();
            }
            foreach (var node in nodes)
            {
                yield return new WaitForSeconds(0.05F);
                bool attacked = DestroyNode(node);
                // The flag becomes true once any node held a unit, and it stays true.
                if (!attackedActor)
                {
                    attackedActor = attacked;
                }
            }

            if (!attackedActor)
            {
                StartCoroutine(FinishAction(2f));
            }
            else
            {
                StartCoroutine(FinishWithoutCallback(1f));
            }
        }

        bool DestroyNode(Node node)
        {
            bool hasAttackedActor = false;
            // Destructible nodes start sinking their occupant before the tile is destroyed below
            // it.
            if (node.IsDestructable())
            {
                StartCoroutine(DropPropsInWater(node.GetActiveObject()));  
            }

            if (node?.GetActiveObject() is Unit unit)
            {
                hasAttackedActor = true;
                animationWaitingSystem.Started();
                // The damage is int.MaxValue, and the reaction callback pairs with the Started
                // just above.
                unit.TakeDamage(int.MaxValue, OnReactionFinished, false);
                PlayGroundSlam(true, node.GridTile.transform);
            }
            else
            {
                PlayGroundSlam(false, node.GridTile.transform);
            }

            node.DestroyTile();

            if (particlePrefab != null)
            {
                // The particle object is spawned as a child of the tile with zeroed local position
                // and rotation, so it sits on the tile's origin.
                var partObject = Instantiate(particlePrefab, node.GridTile.transform);
                partObject.transform.localEulerAngles = Vector3.zero;
                partObject.transform.localPosition = Vector3.zero;
                partObject.gameObject.SetActive(true);
            }

            return hasAttackedActor;
        }

        IEnumerator DropPropsInWater(IActiveObject activeObject)
        {
            Transform propTransform = null;
            // Flaming barrels are removed at once rather than sunk, and this case is checked
            // before the general Prop case.
            if (activeObject is FlamingBarrelProp flamingBarrelProp)
            {
                flamingBarrelProp.CurrentNode.SetActiveObject(null);
                Destroy(flamingBarrelProp.gameObject);
                yield break;
            }
            
            else if (activeObject is Prop propscript )
            {
                propTransform = propscript.transform;
            }

            else if (activeObject is Unit unitscript)
            {
                propTransform = unitscript.transform;
            }

            if (propTransform != null)
            {
                var startPos = propTransform.position;
                // The object sinks 2.5 units over 0.2 seconds: t / animTime rises toward 1, so 0.1
                // seconds in places it halfway.
                var endPos = startPos - Vector3.up * 2.5f;
                float animTime = 0.2f;
                float t = 0f;

                while (t < animTime)
                {
                    propTransform.position = Vector3.Lerp(startPos, endPos, t / animTime);
                    t += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
            }
            if (activeObject is Unit)
            {
                propTransform = ((Unit)activeObject).transform;
            }
           
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            // The preview recomputes and stores direction from the unit's node, which changes the
            // shared field until the next activation sets it again.
            direction = ActionPullTargetFinderUtils.DirectionTargetNode(unit.currentNode, currentNode);
            Node goalNode = currentNode;
            Node goToNode = currentNode.Neighbours[direction];
            var nodes = new List<TilePropsUi>();
            // Unlike Move, each step must pass the showcase check, and the first failing step ends
            // the list, so range 3 with the second tile raised previews one node.
            while (nodes.Count < range)
            {
                goToNode = goalNode.Neighbours[direction];

                if (CanMoveFromNodeShowcase(goToNode, goalNode))
                    goalNode = goToNode;

                if (!CanMoveFromNodeShowcase(goToNode, goalNode))
                    break;
                nodes.Add(new TilePropsUi { Node = goToNode });
            }

            foreach (var node in nodes)
            {
                // All returned entries get IsLast set to true.
                node.IsLast = true;
            }
            return nodes;
        }

        bool CanMoveFromNodeShowcase(Node goToNode, Node currentNode)
        {
            // The target must be enabled, passable and no higher than the node it comes from, and
            // a null target at the grid edge fails.
            return goToNode != null && goToNode.tileLevel <= currentNode.tileLevel &&
                   goToNode.TileCharacteristics.passable && goToNode.GridTile.enabled;
        }

        public virtual bool IsPossibleToMove(Node requiredNode)
        {
            // Only a unit with the Strong trait can push, and only if the column's first step in
            // that unit's direction is allowed.
            IUnit unit = requiredNode.GetActiveObject() as IUnit;
            if (unit == null)
                return false;
            
            if (unit.GetTraitByType<Strong>() == null)
                return false;

            int direction = ActionPullTargetFinderUtils.DirectionTargetNode(requiredNode, currentNode);
            Node goToNode = currentNode.Neighbours[direction];
            return CanMoveFromNode(goToNode, currentNode);
        }

        protected virtual bool CanMoveFromNode(Node goToNode, Node currentNode)
        {
            return goToNode != null && goToNode.TileCharacteristics.passable && goToNode.tileLevel <= currentNode.tileLevel && goToNode.GridTile.enabled;
        }

        public virtual void SetDamageAndRange(int damage, int range)
        {
            // The passed damage is ignored, and the stored damage is forced to int.MaxValue.
            this.damage = int.MaxValue;
            this.range = range;
        }

        public virtual void PlayColumnPropSound()
        {
            ItemSoundPool.PlaySound("ColumnProp", transform);
        }
        
        public virtual void PlayColumnPropSoundWithWoodTiles()
        {
            ItemSoundPool.PlaySound("ColumnPropTiles", transform);
        }

        protected virtual void CheckFinish()
        {
            // onFinished is invoked only when the waiting system reports IsFinished.
            if (animationWaitingSystem.IsFinished)
            {
                onFinished?.Invoke();
            }
        }

        protected virtual void OnReactionFinished()
        {
            animationWaitingSystem.Finished();
            CheckFinish();
        }
    }
}
