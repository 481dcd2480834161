/*
 * Contract for anything that can be damaged: TakeDamage optionally takes a callback for when the
 * hit reaction finishes, and a flag for a blow from behind.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Grid;
using System;

namespace VeldeFen.Highwater.BattleSystem.Core
{
    public interface IAttackable
    {
        public void TakeDamage(int damage, Action onReactionFinished = null, bool isFromBehind = false);
        public int GetCurrentOrientation();

        Action<ActionEffect> applyEffect { get; set; }
        bool IsDestroyed { get; }
        Node CurrentNode { get; }
    }
}
