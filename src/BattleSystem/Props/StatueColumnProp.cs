/*
 * A pushable column prop: when a unit pushes it from one of the eight nodes around it, the unit
 * plays a push animation, and on that animation's hit event the column topples away from the
 * pusher. GetDirection turns the pusher's node into a direction. GetStartingAffectedNodes picks
 * the two far-side nodes for that direction, and a lane walk collects up to range nodes from each.
 * That walk is shared in form by Move and by the GetAffectedNode preview. ActionOnNodes then kills
 * units, sinks destructible objects and destroys tiles along the lanes. The action finishes either
 * after a fixed delay or once every crushed unit's reaction reports back; Activate and
 * GetAffectedNode both overwrite the shared direction field before it is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class StatueColumnProp : Prop, IActivate
    {
        /// <summary>
        /// Returned as the only entry of ActivatorsIdTypes.
        /// </summary>
        public const string ACTIVATOR_ID = "Push Column";

        /// <summary>
        /// Hashed once, so OnAnimationEventReceived sets the fall parameter by id.
        /// </summary>
        public static readonly int FALL_DIRECTION = Animator.StringToHash("FallDirection");

        [SerializeField] private int damage = 0;
        [SerializeField] protected GameObject particlePrefab;

        /// <summary>
        /// Index into Neighbours along which the column falls: 0, 2, 4 or 6 when GetDirection
        /// matches a side, -1 otherwise.
        /// </summary>
        protected int direction;
        /// <summary>
        /// Node of the pushing unit; the push animation's event handler is attached and detached
        /// through its active object.
        /// </summary>
        protected Node startNode;
        /// <summary>
        /// Callback given to Activate, invoked by FinishAction after the column is destroyed.
        /// </summary>
        private Action onFinished;
        private IActiveObject owner;

        [SerializeField] protected Animator animator;
        [SerializeField] protected int range;
        [SerializeField] private int orientation;

        /// <summary>
        /// Tracks the damage reactions of crushed units; CheckFinish ends the action only once it
        /// reports IsFinished.
        /// </summary>
        protected AnimationWaitingSystem animationWaitingSystem = new AnimationWaitingSystem();

        public Action OnPickedUp { get; set; }

        /// <summary>
        /// A new list on each read.
        /// </summary>
        public List<string> ActivatorsIdTypes => new() { ACTIVATOR_ID };

        public Node CurrentNode => currentNode;

        public int Damage => damage;
        public bool CanShareSpace => false;
        public bool ApplyOnActivate => false;

        public event Action OnDestroy;

        /// <summary>
        /// 1 when the pusher stands more than one tile level above the column, else 0; set in
        /// Activate.
        /// </summary>
        private int animationIndex;

        /// <summary>
        /// Seconds ActionOnNodes waits after the last tile is destroyed before hiding the model.
        /// </summary>
        [SerializeField]
        private float disableTime;

        /// <summary>
        /// Records the push, then replaces the pushing unit's current attack action. The callback
        /// given to RemoveCurrentAttackAction starts the push animation and listens for its events,
        /// so nothing falls until that animation raises HitTarget.
        /// </summary>
        public void Activate(Node node, Node ownerNode, Action onFinished)
        {
            startNode = node;
            this.onFinished = onFinished;
            direction = GetDirection(node);
            // Example: pusher at level 3 and column at level 1 give 3 - 1 = 2, which is over 1, so
            // 1; equal levels give 0.
            animationIndex = (int)node.tileLevel - (int)currentNode.tileLevel > 1 ? 1 : 0;

            var activeObject = ownerNode?.GetActiveObject();
            owner = activeObject;

            var actionUnit = node.GetActiveObject() as Unit;
            actionUnit.RemoveCurrentAttackAction(() =>
            {
                var unit = node.GetActiveObject() as IUnit;
                unit.GetAnimationController()
                    .OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationClipType.PushShelf));
                unit.GetAnimationController().HitActionDefault();
                unit.GetAnimationEventReceiver().AnimationEvent += OnAnimationEventReceived;
            });
        }

        /// <summary>
        /// Detaches itself on the first event of any kind, so the column falls only if that first
        /// event is HitTarget. The detach reaches the same receiver only while startNode still
        /// holds the pusher.
        /// </summary>
        protected virtual void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            (startNode.GetActiveObject() as IUnit).GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;

            if (animationEvent == AnimationEvents.HitTarget)
            {
                animator.SetInteger(FALL_DIRECTION, direction);
                ItemSoundPool.PlaySound("MuseumStatue", transform);
                animator.enabled = true;
                ApplyEffectsOnHit();
            }
        }
        /// <summary>
        /// The fall runs only when both far-side start nodes pass CanMoveFromNode; otherwise
        /// neither Move nor FinishAction is started from here.
        /// </summary>
        protected void ApplyEffectsOnHit()
        {
            var neighbourNode = currentNode.Neighbours[direction];
            if (CanFallInDirection(direction))
            {
                StartCoroutine(Move());
                DisableGlowingEffect();
            }
        }

        /// <summary>
        /// For each of the two start lanes, steps along direction until range nodes are taken or a
        /// node fails CanMoveFromNodeShowcase. Every accepted node is added once, whether occupied
        /// or not, and lane one's nodes come before lane two's. Example with range 3: lane node A
        /// is empty, B holds a unit and C is impassable, so A and B are collected and the walk
        /// stops at C.
        /// </summary>
        private IEnumerator Move()
        {
            List<Node> checkedNodes = new List<Node>();
            var startingNodes = GetStartingAffectedNodes(direction);

            for (int i = 0; i < startingNodes.Length; i++)
            {
                var counter = 0;
                Node node = startingNodes[i];
                while (counter < range)
                {
                    Node neighbourNode = node;
                    if (CanMoveFromNodeShowcase(neighbourNode, currentNode))
                    {
                        // Advances before the occupancy check, so the next pass tests the
                        // following node; a null neighbour ends the lane at that test.
                        node = node.Neighbours[direction];
                        if (neighbourNode.GetActiveObject() != null)
                        {
                            checkedNodes.Add(neighbourNode);
                            counter += 1;
                            continue;
                        }
                    }
                    else
                    {
                        break;
                    }

                    checkedNodes.Add(neighbourNode);
                    counter += 1;
                }
            }

            // Waits for the whole tile sequence, so Move ends only after ActionOnNodes does.
            yield return StartCoroutine(ActionOnNodes(checkedNodes));
        }

        /// <summary>
        /// Clears the column from its node and raises OnDestroy before FinishFalling and Destroy.
        /// onFinished is called last, so the caller resumes after the prop is gone.
        /// </summary>
        protected virtual IEnumerator FinishAction(float wait)
        {
            yield return new WaitForSeconds(wait);
            currentNode.SetActiveObject(null);
            OnDestroy?.Invoke();

            FinishFalling();

            Destroy(gameObject);
            onFinished.Invoke();
        }
        protected virtual void FinishFalling()
        {
            currentNode.TileCharacteristics.disabled = true;
            // Detaching with worldPositionStays keeps the fallen animator object in place. It then
            // survives Destroy(gameObject) in FinishAction, which would otherwise remove it as a
            // child.
            animator.transform.SetParent(null, true);
        }

        /// <summary>
        /// After 0.4 s, handles nodes in list order, pausing 0.1 s before every second node (the
        /// 2nd, 4th and so on, since index starts at 1). Units take int.MaxValue damage with
        /// OnReactionFinished as the callback and are registered with animationWaitingSystem. Every
        /// node gets the particle, if one is set, and has its tile destroyed.
        /// </summary>
        protected virtual IEnumerator ActionOnNodes(List<Node> nodes)
        {
            yield return new WaitForSeconds(0.4f);
            int index = 1;
            bool dies = false;

            foreach (Node node in nodes)
            {
                if (index % 2 == 0)
                {
                    yield return new WaitForSeconds(0.1f);
                }
                index++;

                if (node.IsDestructable())
                {
                    // Sinks the destructible node's object in parallel; this coroutine is not
                    // awaited.
                    StartCoroutine(DropPropsInWater(node.GetActiveObject()));
                }

                if (node?.GetActiveObject() is Unit)
                {
                    animationWaitingSystem.Started();
                    ((Unit)node.GetActiveObject()).TakeDamage(int.MaxValue, OnReactionFinished, false);
                    // Once any unit is hit, finishing is left to OnReactionFinished instead of the
                    // timed FinishAction below.
                    dies = true;

                    if (particlePrefab != null)
                    {
                        var particle = Instantiate(particlePrefab, node.GridTile.transform);
                        particle.transform.localEulerAngles = Vector3.zero;
                        particle.transform.localPosition = Vector3.zero;
                        particle.gameObject.SetActive(true);
                    }
                }
                else if (particlePrefab != null)
                {
                    var particle = Instantiate(particlePrefab, node.GridTile.transform);
                    particle.transform.localEulerAngles = Vector3.zero;
                    particle.transform.localPosition = Vector3.zero;
                    particle.gameObject.SetActive(true);
                }

                node.DestroyTile();
            }

            yield return new WaitForSeconds(disableTime);
            if(model != null)
            {
                model.gameObject.SetActive(false);
            }
            // With no unit hit nothing else calls FinishAction, so it is scheduled here after 2 s.
            if (!dies)
            {
                StartCoroutine(FinishAction(2f));
            }
        }

        /// <summary>
        /// Moves the object's transform 2.5 units down over 0.2 s, stepping by Time.deltaTime once
        /// per frame. Prop is checked first and Unit second; an object that is neither is left in
        /// place.
        /// </summary>
        private IEnumerator DropPropsInWater(IActiveObject activeObject)
        {
            Transform propTransform = null;

            var prop = activeObject as Prop;
            if (prop != null)
            {
                propTransform = prop.transform;
            }
            else
            {
                var unit = activeObject as Unit;
                if (unit != null)
                {
                    propTransform = unit.transform;
                }
            }

            if (propTransform != null)
            {
                var startPos = propTransform.position;
                var endPos = startPos - Vector3.up * 2.5f;
                var animTime = 0.2f;
                var t = 0f;
                while (t < animTime)
                {
                    propTransform.position = Vector3.Lerp(startPos, endPos, t / animTime);
                    t += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
            }

            var unitObj = activeObject as Unit;
            if (unitObj != null)
            {
                propTransform = unitObj.transform;
            }

        }

        /// <summary>
        /// Previews the fall for a unit using the same lane walk as Move, starting from the
        /// direction of the unit's node. For the same board state it lists the same nodes Move
        /// would collect. It overwrites the shared direction field, and every entry is flagged
        /// IsLast.
        /// </summary>
        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            direction = GetDirection(unit.currentNode);
            var startingNodes = GetStartingAffectedNodes(direction);

            List<TilePropsUi> affectedNode = new();

            for (int i = 0; i < startingNodes.Length; i++)
            {
                var counter = 0;
                Node node = startingNodes[i];
                while (counter < range)
                {
                    Node neighbourNode = node;
                    if (CanMoveFromNodeShowcase(neighbourNode, currentNode))
                    {
                        node = node.Neighbours[direction];
                        if (neighbourNode.GetActiveObject() != null)
                        {
                            affectedNode.Add(new TilePropsUi { Node = neighbourNode });
                            counter += 1;
                            continue;
                        }
                    }
                    else
                    {
                        break;
                    }

                    affectedNode.Add(new TilePropsUi { Node = neighbourNode });
                    counter += 1;
                }
            }
            foreach (var item in affectedNode)
            {
                item.IsLast = true;
            }

            return affectedNode;
        }

        /// <summary>
        /// Returns the two nodes on the far side from the pusher. For example, a push from the TOP
        /// pair gives direction 6, so the lanes start at DOWN.DOWN and DOWNLEFT.DOWN. Any other
        /// direction, such as -1, leaves both entries null, which CanFallInDirection and the lane
        /// walks treat as blocked.
        /// </summary>
        Node[] GetStartingAffectedNodes(int direction)
        {
            var startingNodes = new Node[2];
            switch (direction)
            {
                case 2:
                    startingNodes[0] = currentNode.Neighbours[NeighbourIndex.TOP];
                    startingNodes[1] = currentNode.Neighbours[0].Neighbours[NeighbourIndex.TOP];
                    break;
                case 6:
                    startingNodes[0] = currentNode.Neighbours[NeighbourIndex.DOWN].Neighbours[NeighbourIndex.DOWN];
                    startingNodes[1] = currentNode.Neighbours[NeighbourIndex.DOWNLEFT]
                        .Neighbours[NeighbourIndex.DOWN];
                    break;
                case 0:
                    startingNodes[0] = currentNode.Neighbours[0]
                        .Neighbours[0];
                    startingNodes[1] = currentNode.Neighbours[NeighbourIndex.DOWNLEFT]
                        .Neighbours[0];
                    break;
                case 4:
                    startingNodes[0] = currentNode.Neighbours[NeighbourIndex.RIGHT];
                    startingNodes[1] = currentNode.Neighbours[NeighbourIndex.DOWN].Neighbours[NeighbourIndex.RIGHT];
                    break;
            }

            return startingNodes;
        }

        /// <summary>
        /// Lane test: a node that is null, higher than the column, impassable or has a disabled
        /// GridTile ends the lane.
        /// </summary>
        bool CanMoveFromNodeShowcase(Node goToNode, Node currentNode)
        {
            return goToNode != null && goToNode.tileLevel <= currentNode.tileLevel &&
                   goToNode.TileCharacteristics.passable && goToNode.GridTile.enabled;
        }

        /// <summary>
        /// A push from requiredNode is allowed only when it is one of the eight ActivationNodes,
        /// the column can fall along the direction from the column toward requiredNode, and the
        /// direction from requiredNode back to the column is even.
        /// </summary>
        public virtual bool IsPossibleToMove(Node requiredNode)
        {
            var activeObject = requiredNode.GetActiveObject();
            if (!ActivationNodes().Contains(requiredNode))
                return false;
            var lurkDirectionsInverse =
                ActionPullTargetFinderUtils.DirectionTargetNode(currentNode, requiredNode);
            var lurkDirections = ActionPullTargetFinderUtils.DirectionTargetNode(requiredNode, currentNode);
            return CanFallInDirection(lurkDirectionsInverse) && lurkDirections % 2 == 0;
        }

        /// <summary>
        /// Two nodes on each of four sides of the column, the same eight that GetDirection matches.
        /// </summary>
        private List<Node> ActivationNodes()
        {
            return new List<Node>
            {
                currentNode.Neighbours[NeighbourIndex.TOP],
                currentNode.Neighbours[NeighbourIndex.RIGHT],
                currentNode.Neighbours[0].Neighbours[NeighbourIndex.TOP],
                currentNode.Neighbours[0].Neighbours[0],
                currentNode.Neighbours[NeighbourIndex.DOWNLEFT].Neighbours[0],
                currentNode.Neighbours[NeighbourIndex.DOWNLEFT].Neighbours[NeighbourIndex.DOWN],
                currentNode.Neighbours[NeighbourIndex.DOWN].Neighbours[NeighbourIndex.DOWN],
                currentNode.Neighbours[NeighbourIndex.DOWN].Neighbours[NeighbourIndex.RIGHT],
            };
        }

        /// <summary>
        /// Maps a pusher node to a fall direction pointing away from it: TOP pair gives 6, RIGHT
        /// pair 0, Neighbours[0] pair 4 and DOWN pair 2. Any other node gives -1.
        /// </summary>
        int GetDirection(Node requiredNode)
        {
            if (currentNode.Neighbours[NeighbourIndex.TOP] == requiredNode || currentNode
                    .Neighbours[0].Neighbours[NeighbourIndex.TOP] == requiredNode)
            {
                return 6;
            }

            if (currentNode.Neighbours[NeighbourIndex.RIGHT] == requiredNode || currentNode
                    .Neighbours[NeighbourIndex.DOWN].Neighbours[NeighbourIndex.RIGHT] == requiredNode)
            {
                return 0;
            }

            if (currentNode.Neighbours[0].Neighbours[0] == requiredNode ||
                currentNode.Neighbours[NeighbourIndex.DOWNLEFT].Neighbours[0] == requiredNode)
            {
                return 4;
            }

            if (currentNode.Neighbours[NeighbourIndex.DOWN].Neighbours[NeighbourIndex.DOWN] == requiredNode ||
                currentNode.Neighbours[NeighbourIndex.DOWNLEFT].Neighbours[NeighbourIndex.DOWN] == requiredNode)
            {
                return 2;
            }

            return -1;
        }

        /// <summary>
        /// True only when both start nodes for the direction pass CanMoveFromNode; -1 fails because
        /// its start nodes are null.
        /// </summary>
        bool CanFallInDirection(int direction)
        {
            var nodes = GetStartingAffectedNodes(direction);
            for (int i = 0; i < nodes.Length; i++)
            {
                if (!CanMoveFromNode(nodes[i], currentNode))
                {
                    return false;
                }
            }

            return true;
        }

        bool CanMoveFromNode(Node goToNode, Node currentNode)
        {
            return goToNode != null && goToNode.TileCharacteristics.passable &&
                   goToNode.tileLevel <= currentNode.tileLevel && goToNode.GridTile.enabled;
        }

        /// <summary>
        /// The stored damage becomes int.MaxValue whatever value is passed; only range comes from
        /// the arguments.
        /// </summary>
        public virtual void SetDamageAndRange(int damage, int range)
        {
            this.damage = int.MaxValue;
            this.range = range;
        }

        public void SetUp(int orientation)
        {
            this.orientation = orientation;
        }

        public virtual bool ShouldDisableTiles()
        {
            return true;
        }

        protected virtual void CheckFinish()
        {
            if (animationWaitingSystem.IsFinished)
                StartCoroutine(FinishAction(0f));
        }
        /// <summary>
        /// Each crushed unit's damage reaction ends here. After marking it finished, CheckFinish
        /// runs FinishAction at once if animationWaitingSystem reports IsFinished.
        /// </summary>
        protected virtual void OnReactionFinished()
        {
            animationWaitingSystem.Finished();
            CheckFinish();
        }
    }
}
