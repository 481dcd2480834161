/*
 * A plant that counts turn ends and, every turnCount turns, stuns each Unit on a neighbouring node
 * for 1, playing pollen particles and a sound when any was hit. MarkNodes keeps a GridStun buff on
 * the neighbours while the next turn end will fire. HasVisibleActivity reports whether that firing
 * would reach a unit.
 */
using System;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Grid;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class StunPlantProp : TurnProp
    {
        [HideInInspector] [SerializeField] private int turnCount;
        [SerializeField] private ParticleSystem polenParticle;

        /// <summary>
        /// Turn ends since the last firing; reset to 0 when the plant fires.
        /// </summary>
        private int currentTurn;

        /// <summary>
        /// Example with turnCount 3: at currentTurn 2, 2 + 1 is not below 3, so a Unit on any
        /// neighbour makes this true.
        /// </summary>
        public override bool HasVisibleActivity()
        {
            if (currentTurn + 1 < turnCount)
                return false;

            for (int i = 0; i < currentNode.Neighbours.Length; i++)
            {
                if (currentNode.Neighbours[i]?.GetActiveObject() is Units.Unit)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Example with turnCount 3: turn ends take currentTurn to 1, 2, then 3, which fires and
        /// resets it to 0; MarkNodes marks only at 2.
        /// </summary>
        public override void OnTurnEnd(Action onActionFinished)
        {
            currentTurn++;
            bool playParticles = false;
            if (currentTurn >= turnCount)
            {
                currentTurn = 0;

                foreach (var node in currentNode.Neighbours)
                {
                    if (node != null && node.GetActiveObject() is Units.Unit)
                    {
                        var stun = new ActionEffectStun(1);
                        stun.ApplyToTarget(null, node);
                        playParticles = true;
                    }
                }
            }

            MarkNodes();

            if (playParticles)
            {
                polenParticle.Play();
                Sound.ItemSoundPool.PlaySound("PolenPlantAttack", transform);
            }

            onActionFinished?.Invoke();
        }

        public void SetTurnCount(int turnCount)
        {
            this.turnCount = turnCount;
        }

        public override void SetStartPosition(Node node)
        {
            base.SetStartPosition(node);
            // With turnCount 1 the plant fires on every turn end, so its neighbours are marked
            // from placement.
            if (turnCount <= 1)
                MarkNodes();
        }

        /// <summary>
        /// Clears, then re-adds, GridStun so the mark shows only when currentTurn &gt;= turnCount -
        /// 1, the turn before firing.
        /// </summary>
        void MarkNodes()
        {
            for (int i = 0; i < currentNode.Neighbours.Length; i++)
            {
                var node = currentNode.Neighbours[i];
                if (node == null)
                    continue;

                node.GridTile.RemoveBuff(BuffID.GridStun);
                if (currentTurn >= turnCount - 1)
                {
                    node.GridTile.AddBuff(BuffID.GridStun, 0f);
                }
            }
        }
    }
}
