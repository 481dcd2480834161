/*
 * One extra tile of a multi-tile generator. Damage on it is forwarded to the linked GeneratorProp,
 * and it counts as destroyed once the generator's health reaches zero. When the generator dies, it
 * frees and disables this tile but leaves the object in place. It shows no turn activity and
 * finishes its turn at once.
 */
using System;

using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.Sound;

using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class GeneratorChildProp : TurnProp, IAttackable
    {
        #region Fields

        [SerializeField][HideInInspector] private int health;
        [SerializeField] private GeneratorProp generator;

        #endregion Fields

        #region Other properties

        public Action<ActionEffect> applyEffect { get; set; }

        #endregion Other properties

        /// <summary>
        /// No visible activity, so this tile's turn needs no on-screen focus.
        /// </summary>
        public override bool HasVisibleActivity()
        {
            return false;
        }

        #region Public methods

        public Node CurrentNode => currentNode;

        public int GetCurrentOrientation() => -1;

        public bool IsDestroyed => generator.GetHealthPoints() <= 0;

        public void TakeDamage(int damage, Action onReactionFinished = null, bool isFromBehind = false)
        {
            // isFromBehind is not forwarded; the generator receives the default false.
            generator.TakeDamage(damage, onReactionFinished);
        }

        public void DestroyedGenerator()
        {
            // Clears and disables the tile but does not destroy this GameObject.
            currentNode.SetActiveObject(null);
            currentNode.TileCharacteristics.disabled = true;
        }

        public void SetGenerator(GeneratorProp generator)
        {
            this.generator = generator;
            // Registers with the generator so it can be cleared on destruction; repeated calls add
            // duplicate entries.
            generator.AddChildProp(this);
        }

        public override void OnTurnEnd(Action onActionFinished)
        {
            // Does nothing on turn end except finish immediately.
            onActionFinished();
        }

        #endregion Public methods
    }
}
