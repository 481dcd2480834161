/*
 * An undo snapshot of a tile's world position and whether its mesh renderer is enabled.
 */
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos
{
    public class TileMemento : IMemento
    {
        public UndoType Order() => UndoType.Tile;

        public bool MeshRendererEnabled { get; set; }
        public Vector3 Position { get; set; }
    }
}
