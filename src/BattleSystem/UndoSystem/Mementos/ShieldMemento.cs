/*
 * An undo snapshot of a shield's position, Euler angles and parent transform, plus whether it is
 * on the ground and glowing.
 */
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class ShieldMemento : IMemento
    {
        public Vector3 Position { get; set; }
        public Vector3 EulerAngles { get; set; }
        public Transform Parent { get; set; }
        public UndoType Order() => UndoType.Shield;
        public bool IsOnGround { get; set; }
        public bool GlowingEffectActive { get; set; }
    }
}
