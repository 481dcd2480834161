/*
 * Sets fire at INSTANT time on a tile that is neither disabled nor flooded. If the tile is not yet
 * burning, the unit standing on it, or else the ground, gets a fresh flame object and an
 * ActionEffectBurn, and the tile is marked onFire. On a tile that is already burning, only the
 * unit passed in is ignited. Each call with turnCount above zero uses one count, whether or not
 * anything caught fire. It also works as an undo originator: the memento saves the count, and
 * restoring destroys the last flame spawned on a unit.
 */
using System;
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class ActionEffectSetOnFire : ActionEffect, IOriginator<IMemento>
    {
        private readonly GameObject _flameObject;
        /// <summary>
        /// Passed as the turn count of every ActionEffectBurn this effect creates; defaults to 1.
        /// </summary>
        private readonly int _burnTurnCount;

        /// <summary>
        /// Only the latest unit flame is kept; ground flames are not stored.
        /// </summary>
        private GameObject _unitFlame;

        /// <summary>
        /// Guid.Empty means no id has been assigned yet; OriginatorId creates one on first use.
        /// </summary>
        private Guid _originatorId = Guid.Empty;

        public ActionEffectSetOnFire(int turnCount, GameObject flameObject, int burnTurnCount = 1)
        {
            this.turnCount = turnCount;
            _flameObject = flameObject;
            _burnTurnCount = burnTurnCount;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node)
        {
            if (turnCount > 0)
            {
                if (executionTime == this.executionTime && node != null)
                {
                    if (!node.TileCharacteristics.disabled && !node.TileCharacteristics.flooded)
                    {
                        if (!node.TileCharacteristics.onFire)
                        {
                            // A unit on the tile takes the burn itself, with its flame parented to
                            // it, instead of the ground.
                            if (node.GetActiveObject() is Unit unitOn)
                                SetFlameOnUnit(unitOn, node);
                            else
                                SetFlameOnNode(node);

                            // Set after either branch, so a later call on this node takes the
                            // already-burning path.
                            node.TileCharacteristics.onFire = true;
                        }
                        else
                        {
                            // On a burning tile, the unit argument is used rather than the node's
                            // occupant, and non-Unit values are ignored.
                            if(unit is Unit unitFire)
                                SetFlameOnUnit(unitFire, node);
                        }
                    }
                }

                // This sits outside the timing and tile checks, so with turnCount 1 even a call
                // with the wrong timing uses up the effect.
                turnCount--;

                yield return null;
            }
        }

        private void SetFlameOnUnit(Unit unit, Node node)
        {
            // A unit that already burns is skipped before any flame is spawned, so burns do not
            // stack.
            if (unit.GetAttackActionEffectType<ActionEffectBurn>() != null) return;
            
            _unitFlame = UnityEngine.Object.Instantiate(_flameObject, node.WorldPosition, Quaternion.identity);
            _unitFlame.transform.parent = unit.transform;
            var burnEffect = new ActionEffectBurn(_burnTurnCount, _unitFlame, ActionEffectType.UnitTarget);
            unit.AddAttackActionEffect(burnEffect);
            // Applied at the unit's own currentNode rather than the node that caught fire.
            burnEffect.ApplyToTarget(unit, unit.currentNode);
            _unitFlame.SetActive(true);
        }

        private void SetFlameOnNode(Node node)
        {
            // Same no-stacking rule as for units, checked on the node's effects.
            if (node.GetAttackActionEffectType<ActionEffectBurn>() != null) return;
            
            var flame = UnityEngine.Object.Instantiate(_flameObject, node.WorldPosition, Quaternion.identity);
            // Parented to the grid tile so the flame stays with that tile.
            flame.transform.parent = node.GridTile.transform;
            var burnEffect = new ActionEffectBurn(_burnTurnCount, flame, ActionEffectType.Ground);
            node.AddAttackActionEffect(burnEffect);
            burnEffect.ApplyToTarget(null, node);
            flame.SetActive(true);
        }

        public Guid OriginatorId()
        {
            // The assignment expression returns the new id, so the first call both stores and
            // returns it.
            return _originatorId == Guid.Empty ? _originatorId = Guid.NewGuid() : _originatorId;
        }

        public IMemento CreateMemento()
        {
            return new ActionEffectSetOnFireMemento
            {
                TurnCount = turnCount,
            };
        }

        public void SetupFromMemento(IMemento memento)
        {
            if(memento is not ActionEffectSetOnFireMemento actionEffectSetOnFireMemento) return;
            turnCount = actionEffectSetOnFireMemento.TurnCount;
            // Only the unit flame object is destroyed; the onFire flag and burn effects are left
            // as they are.
            if (_unitFlame != null)
                UnityEngine.Object.Destroy(_unitFlame);
            
        }
    }
}
