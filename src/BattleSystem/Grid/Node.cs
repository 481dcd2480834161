/*
 * Models one grid cell: tile type and level, world position, neighbour arrays, the unit or prop
 * occupying it, and which neighbour indices block passage. SetActiveObject keeps a prop that can
 * share space when a unit leaves, and IsAvailable combines occupant, prop and the disabled flag.
 * Destroying a tile either sinks it into water and floods it, or disables it and hides its mesh.
 * On an unsafe tile, the unit that starts its turn there is killed at the end of that turn if it
 * is still there and no unit has reached the node since. CreateMemento and SetupFromMemento save
 * and restore the mutable state for undo.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;

namespace VeldeFen.Highwater.BattleSystem.Grid
{
    [System.Serializable]
    public class Node : IOriginator<IMemento>
    {
        /// <summary>
        /// Raised with the new position when the tile sinks or is rebuilt.
        /// </summary>
        public event Action<Vector3> OnNodePositonChanged;
        public event Action<IActiveObject> OnSetActiveObject;
        public event Action<Unit> OnUnitReachedNode;

        /// <summary>
        /// Set only through SetNeighbors.
        /// </summary>
        public int I { get; private set; }
        public int J { get; private set; }
        [SerializeField] public TileType tileType;
        [SerializeField] public TileLevel tileLevel;
        /// <summary>
        /// Not serialized, so both arrays must be set again through SetNeighbors after loading.
        /// </summary>
        [NonSerialized] Node[] neighbours;
        [NonSerialized] Node[] neighboursAll;
        /// <summary>
        /// Used only while no Tile is assigned; see WorldPosition.
        /// </summary>
        [SerializeField] Vector3 worldPosition;
        public string name;
        IActiveObject activeObject;
        /// <summary>
        /// Kept separately from activeObject, so a prop that can share space survives a unit
        /// leaving the tile.
        /// </summary>
        IActivate activePropObject;

        [SerializeField] Tile gridTile;
        [SerializeField] TileCharacteristics tileCharacteristics;
        [SerializeField] string id;
        /// <summary>
        /// Holds indices from the scheme in GetNodeIndexFromDirection. Duplicates are allowed, and
        /// Remove drops one entry at a time.
        /// </summary>
        [SerializeField] List<int> unpassableNeighboursNodesIndex = new List<int>();

        [SerializeField] Transform root;
        public Action<bool> OnFire;
        /// <summary>
        /// Unit that started its turn on this unsafe tile; cleared when any unit reaches the node
        /// or the turn ends.
        /// </summary>
        Unit unitOnStart;

        /// <summary>
        /// Each new node gets a fresh GUID string id.
        /// </summary>
        public Node()
        {
            worldPosition = Vector3.zero;
            GenerateID();
        }

        public void GenerateID()
        {
            id = Guid.NewGuid().ToString();
        }

        public Node[] Neighbours
        {
            get { return neighbours; }
        }
        public Node[] NeighboursAll
        {
            get { return neighboursAll; }
        }

        public IActiveObject GetActiveObject()
        {
            return activeObject;
        }
        /// <summary>
        /// Placing a prop also records it as the prop. Setting null forgets the prop unless it can
        /// share space. Any other object leaves the prop unchanged. The event fires on every call,
        /// null included.
        /// </summary>
        public void SetActiveObject(IActiveObject activeObject)
        {
            if (activeObject is IActivate)
            {
                activePropObject = activeObject as IActivate;
            }
            else if (activeObject == null)
            {
                if (activePropObject?.CanShareSpace != true)
                {
                    activePropObject = null;
                }
            }
            this.activeObject = activeObject;
            OnSetActiveObject?.Invoke(activeObject);
        }

        /// <summary>
        /// The setter raises no event and does not touch activeObject.
        /// </summary>
        public IActivate ActivePropObject
        {
            get { return activePropObject; }
            set
            {
                activePropObject = value;
            }
        }

        public void SetNeighbors(int i, int j, Node[] neighbours, Node[] neighboursAll)
        {
            this.neighbours = neighbours;
            this.neighboursAll = neighboursAll;
            this.I = i;
            this.J = j;
        }

        /// <summary>
        /// Once a tile is assigned, its transform position wins over the stored value.
        /// </summary>
        public Vector3 WorldPosition
        {
            get
            {
                if (GridTile != null)
                    return GridTile.transform.position;

                return worldPosition;
            }
        }

        public void SetTileType(TileType tileType)
        {
            this.tileType = tileType;
        }

        /// <summary>
        /// Keeps x and z and derives y from tileLevel. With the defaults, Sunken gives -1, Elevated
        /// gives 1.5 and other levels give 0. A sunkenTileHeight that is already negative is used
        /// as is.
        /// </summary>
        public void SetPosition(Vector3 worldPosition, Transform root, float elevatedTileHeight = 1.5f, float sunkenTileHeight = 1f)
        {
            var yPosition = tileLevel switch
            {
                TileLevel.Sunken => sunkenTileHeight > 0 ? sunkenTileHeight * -1 : sunkenTileHeight,
                TileLevel.Elevated => elevatedTileHeight,
                _ => 0
            };
            this.worldPosition = new Vector3(worldPosition.x, yPosition, worldPosition.z);
            this.root = root;
        }


        public Tile GridTile => gridTile;

        /// <summary>
        /// Destructible or unsafe tiles get the GridUnsafeTile buff with value 0f; others return
        /// after naming and colouring the tile.
        /// </summary>
        public void AssignTile(Tile tile)
        {
            gridTile = tile;
            GridTile.name = name;
            GridTile.SetTileColor(tileCharacteristics.tileColor);
            if (!tileCharacteristics.descructable && !tileCharacteristics.unsafeTile)
                return;

            tile.AddBuff(BuffID.GridUnsafeTile, 0f);
        }

        public TileCharacteristics TileCharacteristics => tileCharacteristics;

        public void AddUnpassableNeighboursNodeIndex(int nodeIndex)
        {
            unpassableNeighboursNodesIndex.Add(nodeIndex);
        }

        public void RemoveUnpassableNeighbourNodeIndex(int nodeIndex)
        {
            unpassableNeighboursNodesIndex.Remove(nodeIndex);
        }

        public bool IsNotPassableFromIndex(int nodeIndex)
        {
            return unpassableNeighboursNodesIndex.Contains(nodeIndex);
        }

        /// <summary>
        /// Converts a direction to the index scheme first. Direction 2 checks index 5.
        /// </summary>
        public bool IsNotPassableFromDirection(int direction)
        {
            int nodeIndex = GetNodeIndexFromDirection(direction);
            return unpassableNeighboursNodesIndex.Contains(nodeIndex);
        }

        /// <summary>
        /// Walks directions 0-7 onto indices 1, 2, 5, 8, 7, 6, 3, 0 in order, so index 4 is never
        /// produced. Other directions give -1.
        /// </summary>
        public int GetNodeIndexFromDirection(int direction)
        {
            switch (direction)
            {
                case 0:
                    return 1;
                case 1:
                    return 2;
                case 2:
                    return 5;
                case 3:
                    return 8;
                case 4:
                    return 7;
                case 5:
                    return 6;
                case 6:
                    return 3;
                case 7:
                    return 0;
                default:
                    return -1;
            }
        }

        public string GetID()
        {
            return id;
        }

        /// <summary>
        /// Null neighbours are skipped. Only IUnit occupants count, so an enemy prop does not.
        /// </summary>
        public bool HasEnemyInNeighbours(IUnit unit)
        {
            for (int i = 0; i < Neighbours.Length; i++)
            {
                if (Neighbours[i] != null && Neighbours[i].GetActiveObject() != null && Neighbours[i].GetActiveObject() is IUnit && Neighbours[i].GetActiveObject().IsEnemyTo(unit))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// The order matters. An in-air AIUnit makes the tile available even if it is disabled. An
        /// occupant that is the prop itself does not block, but such a prop must still share space.
        /// </summary>
        public bool IsAvailable()
        {
            //check unit
            if (activeObject is AIUnit aiActiveObject && aiActiveObject.InAir)
                return true;

            if (activeObject != null && activeObject != activePropObject)
                return false;

            //check props
            if (activePropObject != null && !activePropObject.CanShareSpace)
                return false;

            if (tileCharacteristics.disabled)
                return false;

            return true;
        }

        public bool IsDestructable()
        {
            return tileCharacteristics.descructable;
        }

        /// <summary>
        /// Does nothing for tiles that are neither destructible nor unsafe. It scans the scene for
        /// the DestroyableTile closest to this node, within 1 unit, and destroys it.
        /// </summary>
        public void DestroyTile()
        {
            if (!tileCharacteristics.descructable && !tileCharacteristics.unsafeTile)
                return;
            gridTile.RemoveBuff(BuffID.GridUnsafeTile);
            var destroyableTiles = GameObject.FindObjectsOfType<Game.VisualProps.DestroyableTile>();
            // The start value only has to be above the 1-unit cutoff.
            float distance = 1000;
            int targetIndex = 0;
            bool foundTarget = false;

            for (int i = 0; i < destroyableTiles.Length; i++)
            {
                float dist = Vector3.Distance(destroyableTiles[i].transform.position, WorldPosition);
                if (dist < 1f && distance > dist)
                {
                    targetIndex = i;
                    distance = dist;
                    foundTarget = true;
                }
            }
            if (foundTarget)
                destroyableTiles[targetIndex].DestroyTile();

            if (tileCharacteristics.water_below)
            {
                tileLevel = TileLevel.Sunken;
                Vector3 tilePosition = Vector3.zero;
                // Sinks the tile 1 unit below its current height.
                tilePosition = new Vector3(GridTile.transform.position.x, GridTile.transform.position.y - 1, GridTile.transform.position.z);
                GridTile.transform.position = tilePosition;
                OnNodePositonChanged.Invoke(tilePosition);
                tileCharacteristics.flooded = true;

            }
            else
            {
                tileCharacteristics.disabled = true;
                gridTile.SetMeshEnabled(false);
            }
        }

        /// <summary>
        /// Skips the destructible check. A flooded tile leaves the unit alive; a dry tile disables
        /// the tile and kills the unit.
        /// </summary>
        public void DestroyTileWithUnit(Unit unit)
        {
            if (tileCharacteristics.water_below)
            {
                tileLevel = TileLevel.Sunken;
                Vector3 tilePosition = Vector3.zero;
                tilePosition = new Vector3(GridTile.transform.position.x, GridTile.transform.position.y - 1, GridTile.transform.position.z);
                GridTile.transform.position = tilePosition;
                OnNodePositonChanged.Invoke(tilePosition);
                tileCharacteristics.flooded = true;
            }
            else
            {
                tileCharacteristics.disabled = true;
                gridTile.SetMeshEnabled(false);
                unit.KillUnit(false, null);
            }
        }

        /// <summary>
        /// Resets the flooded flag and sets passable, but leaves disabled as it is.
        /// </summary>
        public void MakeTile(TileLevel tileLevel, float yPosition)
        {
            this.tileLevel = tileLevel;
            worldPosition = new Vector3(worldPosition.x, yPosition, worldPosition.z);
            OnNodePositonChanged.Invoke(worldPosition);
            tileCharacteristics.flooded = false;
            tileCharacteristics.passable = true;
        }

        /// <summary>
        /// Clearing unitOnStart here means the end-of-turn kill applies only if no unit has reached
        /// the node since the turn started.
        /// </summary>
        public void UnitReachedNode(Unit unit)
        {
            unitOnStart = null;
            OnUnitReachedNode?.Invoke(unit);
        }

        public void UnitStartTurn(Unit unit)
        {
            if (TileCharacteristics.unsafeTile)
                unitOnStart = unit;
        }

        /// <summary>
        /// Passes KillUnit a callback that calls DestroyTileWithUnit. The start record is always
        /// reset afterwards.
        /// </summary>
        public void UnitEndTurn()
        {
            if (TileCharacteristics.unsafeTile)
            {
                var actObject = GetActiveObject();
                if (actObject is Unit unit)
                {
                    if (unit == unitOnStart)
                    {
                        unit.KillUnit(false, () => { DestroyTileWithUnit(unit); });
                    }
                }
            }
            unitOnStart = null;
        }

        /// <summary>
        /// Created lazily on first request, then returned unchanged; it is separate from the string
        /// id.
        /// </summary>
        Guid _originatorId = Guid.Empty;
        public Guid OriginatorId()
        {
            if (_originatorId != Guid.Empty)
                return _originatorId;
            _originatorId = Guid.NewGuid();
            return _originatorId;
        }

        /// <summary>
        /// Captures only level, flooded, disabled, onFire, occupant, prop, start unit and effects.
        /// Position, tile transform and passable are not saved. The effects go into the memento's
        /// own list, so later changes to AttackEffects do not alter it.
        /// </summary>
        public IMemento CreateMemento()
        {
            var memento = new NodeMemento
            {
                TileLevel = tileLevel,
                TileFlooded = tileCharacteristics.flooded,
                TileDisabled = tileCharacteristics.disabled,
                PropObject = ActivePropObject,
                ActiveObject = activeObject,
                UnitOnStart = unitOnStart,
                OnFire = tileCharacteristics.onFire
            };

            memento.Effects.Clear();
            memento.Effects.AddRange(AttackEffects);

            return memento;
        }

        /// <summary>
        /// Mementos of any other type are ignored. The occupant is assigned directly, so
        /// OnSetActiveObject does not fire on restore.
        /// </summary>
        public void SetupFromMemento(IMemento memento)
        {
            if (memento is not NodeMemento nm)
                return;

            tileLevel = nm.TileLevel;
            tileCharacteristics.flooded = nm.TileFlooded;
            tileCharacteristics.disabled = nm.TileDisabled;
            ActivePropObject = nm.PropObject;
            activeObject = nm.ActiveObject;
            unitOnStart = nm.UnitOnStart;
            tileCharacteristics.onFire = nm.OnFire;
            AttackEffects.Clear();
            AttackEffects.AddRange(nm.Effects);
        }

        public Action<ActionEffect> applyEffect { get; set; }

        public List<ActionEffect> AttackEffects { get; private set; } = new List<ActionEffect>();
    }
}
