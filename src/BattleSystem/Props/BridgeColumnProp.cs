/*
 * A column variant that, when pushed over, lays a walkway instead of wrecking tiles. Each node it
 * falls across gets a tile at the column's own level and height, and each column hit event plays a
 * particle burst. After the last node, a separate bridge object is left in the world and the
 * column itself is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.Grid;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class BridgeColumnProp : ColumnProp
    {
        [SerializeField] private List<ParticleSystem> particleSystems;
        [SerializeField] private GameObject bridgeProp;
        [SerializeField] private ParticleSystem startPuff;
        
        public override void Activate(Node node, Node ownerNode, System.Action onFinished)
        {
            base.Activate(node, ownerNode, onFinished);
            startPuff.Play();
        }

        protected override IEnumerator ActionOnNodes(List<Node> nodes)
        {
            foreach (var node in nodes)
            {
                node.MakeTile(currentNode.tileLevel, currentNode.WorldPosition.y);
            }
            yield return null;
        }

        public override void SetDamageAndRange(int damage, int range)
        {
            // Range counts the column's own node, so a range of 3 spans 2 nodes; damage is left
            // unchanged.
            this.range = range - 1;
        }

        protected override bool CanMoveFromNode(Node goToNode, Node currentNode)
        {
            // Unlike the base check, passability is not required, so the first step may be onto
            // impassable ground as long as it is no higher and its tile is enabled.
            return goToNode != null && goToNode.tileLevel <= currentNode.tileLevel && goToNode.GridTile.enabled;
        }

        protected override void OnColumnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if (animationEvent == AnimationEvents.HitTarget)
            {
                affectedNodesAnim[affectedNodeIndex].MakeTile(currentNode.tileLevel, currentNode.WorldPosition.y);
                // The burst is detached with its world position kept so it outlives the column;
                // the list needs one particle system per affected node.
                particleSystems[affectedNodeIndex].transform.SetParent(null, true);
                particleSystems[affectedNodeIndex].Play();
                affectedNodeIndex++;
                if (affectedNodeIndex >= affectedNodesAnim.Count)
                {
                    StartCoroutine(FinishAction(0));
                    animationEventReceiver.AnimationEvent -= OnColumnAnimationEventReceived;
                }
            }
        }

        protected override IEnumerator FinishAction(float wait)
        {
            currentNode.SetActiveObject(null);
            bridgeProp.transform.SetParent(transform.parent, true);
            // The bridge is rotated by the direction index times 45 degrees about Y, so direction
            // 2 gives 90.
            bridgeProp.transform.localEulerAngles = direction * 45 * Vector3.up;
            bridgeProp.gameObject.SetActive(true);
            bridgeProp.transform.position = affectedNodesAnim[0].WorldPosition;
            bridgeProp.transform.position -= bridgeProp.transform.forward * 0.65f;
            Destroy(gameObject);
            onFinished.Invoke();
            yield return null;
        }
    }
}
