/*
 * Defines the battle control surface that game code drives without knowing the concrete system.
 * The battle name and version come from serialized strings, and the events are virtual so that a
 * subclass can override how they are added and removed. Subclasses implement commands that pick
 * units, actions, move types, nodes and props by name, along with turn skipping and phase
 * selection.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Library;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem
{
    public abstract class BattleControlSystem : MonoBehaviour
    {
        [ShowValueOnly] public string battleName;
        [ShowValueOnly] public string version;

        public virtual event System.Action OnBattleStarted, OnUnitTurnFinished, OnUnitMoveFinished;
        /// <summary>
        /// The handler receives a flag and a callback supplied by the implementation.
        /// </summary>
        public virtual event System.Action<bool, System.Action> OnPlayerTurnStarted;
        public virtual event System.Action<TBPlayer.PlayerSelectedAction, bool> OnPlayerActionChanged;
        public virtual event System.Action<bool> OnGameResult;
        
        public virtual event System.Action<IUnit, string> OnUnitMove, OnUnitDo;
        public virtual event System.Action<IUnit, AttackItemAction> OnBoosterItemUsed;

        /// <summary>
        /// Carries the acting unit and two strings, which match the node name and action passed to
        /// ActivateProp.
        /// </summary>
        public virtual event System.Action<IUnit, string, string> OnActivate;
        public virtual event System.Action<IUnit, IActivate> OnPropInteraction;
        public virtual event System.Action<IUnit> OnSkip;

        public string GetBattleName() => battleName;
        public string GetBattleVersion() => version;

        public abstract void SelectUnitByName(string name);

        public abstract void MoveToNode(string nodeName);

        public abstract void SelectActionByName(string name);

        public abstract void SelectMoveTypeByName(string name);

        public abstract void AttackToNode(string nodeName);

        public abstract void ActivateProp(string nodeName, string action);
        /// <summary>
        /// The caller supplies onFinish so that it can continue once the item's use is complete.
        /// </summary>
        public abstract void ActivateBoosterItem(string name, System.Action onFinish);

        public abstract void SkipTurn();

        public abstract string SelectedUnitName { get; }
        public abstract bool IsHumanPlayer { get; }
        public abstract bool IsFriendlyPlayer { get; }

        public abstract TBPlayer.PlayerSelectedAction SelectedPhase { get; }

        public abstract void SelectAttackPhase();
        public abstract void SelectMovePhase();

        public abstract void SelectPhaseNone();

    }
}
