/*
 * Provides a training dummy prop that can be attacked. It starts with 10 health and loses the
 * damage of each hit. It destroys its game object once health reaches zero or below, for example
 * 10 minus 4 leaves 6, then minus 7 leaves -1 and destroys it.
 */
using System;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class PunchingBag : Prop, IAttackable
    {
        public Action<ActionEffect> applyEffect { get; set; }

        public Node CurrentNode => currentNode;

        /// <summary>
        /// Always reports orientation 0, whatever the prop's rotation.
        /// </summary>
        public int GetCurrentOrientation()
        {
            return 0;
        }

        private int health = 10;

        public bool IsDestroyed
        {
            get
            {
                return health <= 0;
            }
        }

        public void TakeDamage(int damage, Action onReactionFinished = null, bool isFromBehind = false)
        {
            health -= damage;
            if (health <= 0)
            {
                Destroy(gameObject);
            }
            // Runs even after Destroy is called, since Unity destroys the object only at the end
            // of the frame.
            onReactionFinished?.Invoke();
        }
    }
}
