/*
 * Full unit contract that merges the data, event, action, movement, damage, grid-object and undo
 * interfaces. On top of these it adds turn resources, path movement and actions, animation and
 * equipment access, traits, effects and attack targeting.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Units
{
    public interface IUnit : IUnitData, IUnitEventTrigger, IUnitAction, IMoveable, IAttackable, IActiveObject, IOriginator<IMemento>
    {
        void Initialise();

        void RestoreActionPoints();
        void RestoreMovementPoints(bool isBloodLustReset = false);
        void RemoveActionPoints();
        void RemoveMovementPoints();

        void ContinueAfterEffect();

        public bool MoveOnPath(List<Node> path, bool recordMove = false);
        public void DoAction(Node node);

        public UnitAnimationController GetAnimationController();

        bool CanBeSelected();
        bool CanBeDeselected();

        public bool TryExecuteAction(Node node);

        /// <summary>
        /// SetStartPosition(Node) is also declared by IActiveObject; one public method with this
        /// signature satisfies both interfaces.
        /// </summary>
        public void SetStartPosition(Node node);

        public AttackItemAction GetSelectedItemAction();

        /// <summary>
        /// Returns the Unity Coroutine handle for running the effect at the given execution time.
        /// </summary>
        public Coroutine TryToExecuteEffect(ActionEffect actionEffect, ActionEffectExecutionTime executionTime, IUnit unit, Node node);

        GridSearchType GetMovementSearchType();
        UnitEquipPositions GetUnitEquipPositions();
        AnimationEventReceiver GetAnimationEventReceiver();
        UnitTurnBaseAgent GetAgent();
        bool IsMoveActionExecutableOnUnits();
        bool IsMoveOnPathExecutable(List<Node> path);
        UnitTurnState GetCurrentState();
        string UnitName {  get; set; }

        /// <summary>
        /// Both trait lookups take the trait's type as T, constrained to ITrait, rather than a
        /// TraitsType value.
        /// </summary>
        ITrait GetTraitByType<T>() where T : ITrait;
        List<ITrait> GetAllTraitsByType<T>() where T : ITrait;

        void AddTemporaryAttackaction(AttackItemAction action);
        void EquipProp(Prop equipProp);
        void AddHealthPoints(int points);
        void AddMovementPoints(int points);

        /// <summary>
        /// DamageReduction and RangeReduction are settable, so other code can adjust them directly.
        /// </summary>
        int DamageReduction { get; set; }
        int RangeReduction { get; set; }

        bool IsEquipted();

        void AddTemporaryTrait(ITrait trait);
        void RemoveTemporaryTrait(ITrait trait);
        List<DamageInfo> GetCurrentAttackAoeNodes(Node origin, Node target, IGrid grid);
        /// <summary>
        /// onFinish defaults to null, so callers may omit it.
        /// </summary>
        void RemoveCurrentAttackAction(Action onFinish = null);
        void DisableMove();
        void DisableAttack();
    }
}
