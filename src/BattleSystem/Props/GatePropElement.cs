/*
 * One extra tile of a multi-tile gate: damage on it is forwarded to the linked GateProp, and it
 * counts as destroyed once the gate's health reaches zero. SetGate links the two in both
 * directions. When the gate dies, it calls DestroyedGenerator on each element, which clears the
 * element's node and destroys its GameObject.
 */
using System;

using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.Sound;

using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class GatePropElement : Prop, IAttackable
    {
        #region Fields

        [SerializeField][HideInInspector] private int health;
        [SerializeField] private GateProp gateProp;

        #endregion Fields

        #region Other properties

        public Action<ActionEffect> applyEffect { get; set; }

        #endregion Other properties

        #region Public methods

        public Node CurrentNode => currentNode;

        public int GetCurrentOrientation() => -1;

        public bool IsDestroyed => gateProp.GetHealthPoints() <= 0;

        /// <summary>
        /// Only damage and the callback are forwarded; isFromBehind is dropped, so the gate
        /// receives the default false.
        /// </summary>
        public void TakeDamage(int damage, Action onReactionFinished = null, bool isFromBehind = false)
        {
            gateProp.TakeDamage(damage, onReactionFinished);
        }

        public void DestroyedGenerator()
        {
            SetPropDestroyed();
            currentNode.SetActiveObject(null);
            isTargetable = false;

            // Unlike the gate itself, the element's whole GameObject is destroyed after its node
            // is cleared.
            Destroy(this.gameObject);
        }

        public void SetGate(GateProp gateProp)
        {
            this.gateProp = gateProp;
            // Registers with the gate so the gate can destroy this element; call once per element
            // to avoid a duplicate entry.
            gateProp.AddChildProp(this);
        }


        #endregion Public methods
    }
}
