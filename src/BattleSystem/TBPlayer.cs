/*
 * Base class for one battle team: it owns the team's unit list, tracks which unit is selected, and
 * relays unit callbacks to the grid UI and to listeners through events. StartBattle wires each
 * unit through SetupUnit and must run before turns. StartTurn restores points and resets the
 * selection. Units report moves, actions, turn ends and deaths back here; a finished turn either
 * advances the selection or ends the player's turn through postTurn. OnBattleFinish and unit death
 * undo the wiring, and derived classes supply node clicks and pre-turn handling.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Library;
using SceneField = PixelCrushers.DialogueSystem.SceneField;

namespace VeldeFen.Highwater.BattleSystem{
    public abstract class TBPlayer : MonoBehaviour, ITBPlayerUIData{
        /// <summary>
        /// Team id copied into each friendly unit's FriendlyTeamIds by StartBattle.
        /// </summary>
        [SerializeField, ShowValueOnly] public int teamID = 1000;
        
        public List<BattlePosition> startingPositions = new List<BattlePosition>();
        public List<Unit> units;
        public List<Unit> spawningUnits = new List<Unit>();
        /// <summary>
        /// Index into units of the selected unit; -1 means no selection, which lets SelectUnit
        /// accept any unit, and OnUnitDied adjusts it when list positions shift.
        /// </summary>
        protected int selectedUnitIndex = 0;
        
        /// <summary>
        /// OnUnitCloned appends clones here rather than to units.
        /// </summary>
        public List<Unit> clonedUnits = new List<Unit>();
        
        /// <summary>
        /// Plain delegate fields; preTurn and resetTurn are invoked without a null check, so they
        /// must be assigned before StartTurn or a bloodlust reset.
        /// </summary>
        public Action<bool> preTurn;
        public Action postTurn;
        public Action resetTurn;
        public Action nextCharacter;
        public IGrid grid;
        public IGridUI gridUI;
        
        public Transform DefaultSpawnPosition { get; set; }

        protected readonly List<TBPlayer> enemyTeams = new List<TBPlayer>();
        
        [SerializeField] private List<TBPlayer> friendlyTeams = new List<TBPlayer>();
        
        /// <summary>
        /// Set to Waiting when the turn ends; OnUnitDied uses it to decide how to repair the
        /// selection.
        /// </summary>
        protected PlayerTurnState turnState;
        protected PlayerSelectedAction currentSelectedAction;
        protected List<Node> currentPlayerPath;
        protected Node selectedNode;
        protected bool isBattleFinished;
        
        public bool IsEliminated => units.Count <= 0;
        public PlayerSelectedAction CurrentSelectedAction => currentSelectedAction;
        public List<TBPlayer> EnemyTeams => enemyTeams;
        public List<TBPlayer> FriendlyTeams => friendlyTeams;
        
        public virtual void StartBattle(){
            isBattleFinished = false;
            foreach (var unit in units) {
                if(unit.TryGetComponent(out ICharacter character)) {
                    character.SwitchToTb();
                }
                
                // Adds each friendly team's id once; the Contains check prevents duplicates if
                // StartBattle runs again.
                friendlyTeams.ForEach(ft =>
                {
                    if (!unit.FriendlyTeamIds.Contains(ft.teamID))
                    {
                        unit.FriendlyTeamIds.Add(ft.teamID);
                    }
                });
                SetupUnit(unit);
            }
            
            foreach (var unit in units) {
                unit.InitialiseIsSwimming(); // should be initialized after all units are setup so water nodes are set up properly
            }
            currentSelectedAction = PlayerSelectedAction.Move;
        }

        protected virtual void SetupUnit(Unit unit) {
            SetupUnit(unit, unit.WorldPos());
        }

        /// <summary>
        /// Snaps the unit to the closest grid node, initialises it, then points its single-slot
        /// callbacks at this player and subscribes to its events. The += subscriptions are removed
        /// only in BattleFinish, so each SetupUnit on a unit must be paired with one BattleFinish.
        /// </summary>
        protected virtual void SetupUnit(Unit unit, Vector3 pos) {
            var node = grid.GetClosestNodeOnGrid(pos);
            unit.SetStartPosition(node);
            
            unit.Initialise();
            unit.onUnitDied = OnUnitDied;
            unit.onTurnFinished = OnUnitTurnFinished;
            unit.onMoveFinished = OnUnitMoveFinished;
            unit.SetIsEneemyTo(IsThisEnemyUnit);
            unit.UnitResetBloodLust += ResetUnitBloodLust;
            unit.postAction += OnPostAction;
            unit.onEquipted += OnEquiptedAction;
            unit.getReachableNodes = GetNodesInRange;
            unit.RestoreFullHealthPoints();
            // Reparents the unit under this player's transform.
            unit.transform.SetParent(transform);
            unit.SetOrentation(unit.StartOrentation);
            unit.onCloneSelf = OnUnitCloned;
            unit.OnRangeReduction = OnUnitRangeReduction;
            unit.getGrid = GetGrid;
        }

        public void OnBattleFinish() {
            isBattleFinished = true;
            units.ForEach(BattleFinish);
        }

        /// <summary>
        /// Reverses SetupUnit: unsubscribes the events and nulls the callbacks so the unit no
        /// longer calls into this player, then lets the unit run its own cleanup. Used both at
        /// battle end and for a unit that dies mid-battle.
        /// </summary>
        private void BattleFinish(Unit unit) {
            unit.SetIsEneemyTo(IsThisEnemyUnit);
            unit.UnitResetBloodLust -= ResetUnitBloodLust;
            unit.postAction -= OnPostAction;
            unit.onEquipted -= OnEquiptedAction;

            unit.onCloneSelf = null;  // just in case
            unit.onUnitDied = null;
            unit.onTurnFinished = null;
            unit.onMoveFinished = null;
            unit.getReachableNodes = null;
            unit.OnRangeReduction = null;
            unit.getGrid = null;
            
            unit.OnBattleFinish();
        }
        
        /// <summary>
        /// Any unit not currently in units, including one removed after dying, counts as an enemy.
        /// </summary>
        private bool IsThisEnemyUnit(Unit unit) => !units.Contains(unit);
        
        /// <summary>
        /// Every unit gets its action and movement points back before preTurn runs, and the
        /// selection restarts at index 0.
        /// </summary>
        public virtual void StartTurn(bool initialTurn = false){
            units.ForEach(p => p.RestoreActionPoints());
            units.ForEach(p => p.RestoreMovementPoints());
            units.ForEach(p => p.SetUnitStartTurn());
            selectedUnitIndex = 0;
            preTurn.Invoke(initialTurn);
            ResetTargetIndicator();
        }

        /// <summary>
        /// Acts on the selected unit, whichever unit raised the event. Setting the index to -1
        /// before re-selecting lets SelectUnit accept the unit even if it currently refuses
        /// deselection.
        /// </summary>
        private void ResetUnitBloodLust() {
            units[selectedUnitIndex].RestoreActionPoints();
            units[selectedUnitIndex].RestoreMovementPoints(true);
            units[selectedUnitIndex].SetUnitStartTurn();
            resetTurn.Invoke();
            ResetTargetIndicator();

            var previousIndex = selectedUnitIndex;
            selectedUnitIndex = -1;
            SelectUnit(units[previousIndex]);
        }
        
        /// <summary>
        /// Changes the selection only if there is no valid current selection or the current unit
        /// allows deselection, and the target is in this list, selectable and alive. On success it
        /// deselects the old unit, raises Attack, runs the callback, clears the path, refreshes the
        /// grid, then raises Move. Otherwise it returns false and leaves the selection unchanged.
        /// </summary>
        public bool SelectUnit(IUnit unit, Action onUnitChanged = null){
            if(units.Count == 0) return false;

            // With 3 units: index -1 passes the first test; index 3 fails all three tests, so
            // selection is refused; index 1 passes only if units[1].CanBeDeselected().
            if (selectedUnitIndex > units.Count || selectedUnitIndex < 0 || (selectedUnitIndex < units.Count && units[selectedUnitIndex].CanBeDeselected())) {
                // A null argument gives -1 and is rejected; a non-null IUnit that is not a Unit
                // throws on the cast.
                var index = units.IndexOf((Unit) unit);
                if (index >= 0 && units[index].CanBeSelected() && units[index].GetHealthPoints() > 0) {
                    if(selectedUnitIndex <= units.Count && selectedUnitIndex >= 0)
                        units[selectedUnitIndex].SetSelected(false);
                    selectedUnitIndex = index;
                    units[selectedUnitIndex].SetSelected(true);
                    SelectAction(PlayerSelectedAction.Attack);
                    onUnitChanged?.Invoke();
                    ClearNodePath();
                    gridUI.UpdateVisuals();
                    SelectAction(PlayerSelectedAction.Move);
                    return true;
                }
            }
            
            return false;
        }

        protected virtual void ClearNodePath() {
            currentPlayerPath = null;
            selectedNode = null;
            gridUI.ClearNodesVisualLines();
            HalfCoverIndicatorUpdate(null);
        }
        /// <summary>
        /// Stays on the unit in Attack mode while it has action points; otherwise ends the turn
        /// through SkipUnitTurn, which targets the selected unit.
        /// </summary>
        protected virtual void OnUnitMoveFinished(IUnit unit) {
            UnitTurnMoveFinished?.Invoke();
            
            if (unit.GetActionPoints() > 0) {
                SelectAction(PlayerSelectedAction.Attack);

            } else {
                SkipUnitTurn();
            }
        }

        /// <summary>
        /// Returns to Move after an action when movement points remain; otherwise the mode is left
        /// as is.
        /// </summary>
        protected void OnPostAction(IUnit unit, Action onFinished) {
            if (unit.GetMovementPoints() > 0) {
                SelectAction(PlayerSelectedAction.Move);
            }
        }
        
        private void OnEquiptedAction(IUnit unit, bool equipted) {
            if (equipted) {
                SelectAction(PlayerSelectedAction.Attack);
            }
        }
        protected void UnitTurnFinishEventTrigger() {
            UnitTurnFinished?.Invoke();
        }
                
        /// <summary>
        /// Also called from OnUnitDied. If no other unit can take over, the player's turn ends: all
        /// units are deselected, the state becomes Waiting and postTurn runs.
        /// </summary>
        protected virtual void OnUnitTurnFinished(IUnit unit){
            UnitTurnFinishEventTrigger();
            
            if (!SelectNextUnitAfterUnitTurnFinish()) {
                units.ForEach(u => u.SetSelected(false));
                turnState = PlayerTurnState.Waiting;
                postTurn?.Invoke();
                
            } else {
                nextCharacter?.Invoke();
            }
        }
        
        /// <summary>
        /// Removes a dead unit while keeping selectedUnitIndex on the same selected unit despite
        /// the index shift. Example: A, B, C with B selected at 1; if A dies, B is found through
        /// isSelected and the index becomes 0. If B itself dies, IndexOf(B) after removal is -1, so
        /// the next search starts at index 0.
        /// </summary>
        private void OnUnitDied(IUnit unit)
        {
            var diedUnit = (Unit) unit;
            
            if (turnState == PlayerTurnState.Waiting) {
                units.Remove(diedUnit);
                selectedUnitIndex = 0;
            } else {
                // This local shadows the field; it holds the dead unit's position before removal.
                var selectedUnitIndex = units.IndexOf(diedUnit);
                var temporarySelectedUnit = units.Find(u => u.isSelected);
                units.Remove(diedUnit);
                
                if (selectedUnitIndex == this.selectedUnitIndex) {
                    this.selectedUnitIndex = temporarySelectedUnit != null ? units.IndexOf(temporarySelectedUnit) : 0;
                    OnUnitTurnFinished(unit);
                } else if (temporarySelectedUnit != null) {
                    this.selectedUnitIndex = units.IndexOf(temporarySelectedUnit);
                }
            }

            // The dead unit is unhooked as at battle end before listeners hear of the death.
            diedUnit.RememberPostActionOnDeath();
            
            BattleFinish(diedUnit);
            onUnitDied?.Invoke(unit);
        }
        protected void SetUnitCreated(Unit unit) {
            OnUnitCreated?.Invoke(unit);
        }

        public event Action UnitTurnFinished;
        public event Action UnitTurnMoveFinished;
        public event Action<Unit> EnemyUnitClicked;
        public event Action PreTurnFinished;
        public event Action<PlayerSelectedAction> OnActionChanged;
        public event Action<bool> OnUnitChanged;
        public event Action<List<DamageInfo>> OnUnitTargetChanged;
        public event Action<IUnit> onUnitDied;
        public event Action<Unit> OnUnitCreated;
        public event Action<Node> OnHalfCoverIndicator; 

        /// <summary>
        /// The base version only raises OnActionChanged and does not change currentSelectedAction.
        /// </summary>
        public virtual void SelectAction(PlayerSelectedAction selectedAction) {
            OnActionChanged?.Invoke(selectedAction);
        }

        public virtual void SelectActionWithoutActivators(PlayerSelectedAction selectedAction) {
        }

        /// <summary>
        /// These three forward to the selected unit without a bounds check, so they need a valid
        /// selectedUnitIndex; -1 or an index past the end throws.
        /// </summary>
        public void SkipUnitTurn() {
            units[selectedUnitIndex].SkipTurn();
        }
        
        public void ActivateAction(Node node, string id) {
            units[selectedUnitIndex].ActivateAction(node, id);
        }

        public void ActivateBoosterItem(int index, Action onFinish) {
            units[selectedUnitIndex].ActivateBoosterItem(index, onFinish);
        }
        
        /// <summary>
        /// Tries each position once, starting after the current unit and wrapping around; with 4
        /// units and index 3, it tries 0, 1, 2, then 3. The callback reports whether this is the
        /// human player.
        /// </summary>
        protected bool SelectNextUnitAfterUnitTurnFinish() {
            if (units.Count == 0) {
                return false;
            }

            var newIndex = selectedUnitIndex;
            newIndex++;
            newIndex %= units.Count;
            
            for (int i = 0; i < units.Count; i++) {
                if (SelectUnit(units[newIndex], () => OnUnitChanged?.Invoke(this is TBPlayerHuman))) {
                    ResetTargetIndicator();
                    return true;
                }
                newIndex++;
                newIndex %= units.Count;
            }

            return false;
        }
        
        /// <summary>
        /// Clears the selection so the current unit's deselect rule cannot block, then takes the
        /// first acceptable unit from index 0. No OnUnitChanged callback is passed here.
        /// </summary>
        protected bool SelectUnitOnTurnStart() {
            if (units.Count == 0) {
                return false;
            }

            selectedUnitIndex = -1;
            var newIndex = 0;

            for (int i = 0; i < units.Count; i++) {
                if (SelectUnit(units[newIndex])) {
                    return true;
                }
                newIndex++;
                newIndex %= units.Count;
            }
            
            return false;
        }

        public PlayerSelectedAction GetCurrentPlayerAction() => currentSelectedAction;
        
        /// <summary>
        /// Adding Count keeps an offset of -1 from going negative: with 3 units, index 0 and offset
        /// -1, (0 - 1 + 3) % 3 = 2. A larger negative total leaves a negative remainder, which
        /// falls back to units[0].
        /// </summary>
        public IUnit GetCurrentUnit(int indexoffset = 0){
            var selIndex = selectedUnitIndex;
            if (units.Count == 0) {
                return null;
            }
            
            selIndex = (selIndex + indexoffset + units.Count) % units.Count;
            if (selIndex >= 0 && selIndex < units.Count) return units[selIndex];
            return units[0];
        }

        public virtual List<Node> GetAllVisibleNodes() => new List<Node>();
        public abstract bool NodeClicked(Node node);
        public abstract void OnPreturnFinished();

        /// <summary>
        /// Acts only with a valid selection. The unit reports through the callback whether a move
        /// action is now selected; if not, the highlighted node and path lines are cleared before
        /// the grid refreshes.
        /// </summary>
        public void SelectMoveAction(int itemIndex) {
            if (selectedUnitIndex >= 0 && selectedUnitIndex < units.Count) {
                units[selectedUnitIndex].SelectMoveAction(itemIndex, isMoveActionSelected =>
                {
                    if (!isMoveActionSelected) {
                        gridUI.SelectedNode(null);
                        gridUI.ClearNodesVisualLines();
                    }

                    gridUI.UpdateVisuals();
                });
            }
        }

        /// <summary>
        /// An itemIndex of -1 removes the current attack action instead of selecting one; this
        /// needs a valid selectedUnitIndex.
        /// </summary>
        public void SelectAttackAction(int itemIndex) {
            if (itemIndex == -1) {
                units[selectedUnitIndex].RemoveCurrentAttackAction();
            } else {
                units[selectedUnitIndex].SelectAttackAction(itemIndex);
            }
            UpdateAttackActionVisuals();
            NewAttackActionSelected();
        }

        protected virtual void NewAttackActionSelected() {
            
        }
        
        public void UpdateAttackActionVisuals() {
            gridUI.UpdateVisuals();
            ResetTargetIndicator();
        }

        /// <summary>
        /// Clears the target by raising the event with null and forgets the selected node.
        /// </summary>
        protected void ResetTargetIndicator() {
            OnUnitTargetChanged?.Invoke(null);
            selectedNode = null;
        }

        protected void UnitManuallyChanged() {
            OnUnitChanged?.Invoke(this is TBPlayerHuman);
            ResetTargetIndicator();
            gridUI.UpdateVisuals();
        }

        /// <summary>
        /// The index is not range-checked; an out-of-range value throws.
        /// </summary>
        public void SelectUnitByIndex(int index) {
            if (SelectUnit(units[index], () => OnUnitChanged?.Invoke(this is TBPlayerHuman))) {
                ResetTargetIndicator();
            }
        }
        
        /// <summary>
        /// Previews a prop activator for the selected unit. For each affected node marked IsLast it
        /// builds a DamageInfo from the activator's damage and buffs against whatever occupant is
        /// an IUnit (null otherwise), then publishes the list as the target. If no prop is
        /// selected, the target is cleared with null.
        /// </summary>
        public void SelectPropActivator(IActivate activate) {
            if (selectedUnitIndex < 0 || selectedUnitIndex >= units.Count) {
                return;
            }

            units[selectedUnitIndex].SelectPropActivator(activate);
            gridUI.UpdateVisuals();

            var lastNode = units[selectedUnitIndex].SelectedActivateProp?.GetAffectedNode(units[selectedUnitIndex]).FindAll(N => N.IsLast);
            var damages = new List<DamageInfo>();
            if (lastNode != null) {
                foreach ( TilePropsUi node in lastNode ) {
                    var attackableNode = node.Node.GetActiveObject() as IUnit;
                    damages.Add(new DamageInfo(attackableNode, node.Node, activate.Damage, activate.GetAttackBuffs(attackableNode)));
                }

                SelectTarget(damages);
            }
            else {
                SelectTarget(null);
            }
        }

        public void RemoveTemporaryActions(Action onFinish = null, bool animated = true)
        {
            units[selectedUnitIndex].RemoveTemporarilyAttacks(true, onFinish, animated);
        }

        public void ForceRefreshGridUI() {
            gridUI.UpdateVisuals();
        }

        public void SelectTarget(List<DamageInfo> damageInfos) {
            OnUnitTargetChanged?.Invoke(damageInfos);
        }

        protected void SetEnemyUnitClicked(Unit unit) {
            EnemyUnitClicked?.Invoke(unit);
        }

        /// <summary>
        /// Given to units as getReachableNodes. It runs the action's search over its range and
        /// marks the objects on the found nodes as targetable. Except for AllTilesWithCharacters
        /// and AllCharactersInRangeFromAir, a node is kept only if a LosVisibleIncluding search
        /// from the same start with a fixed range of 5 also found it.
        /// </summary>
        private List<Node> GetNodesInRange(Node startNode, AttackItemAction itemAction) {
            var reachableNodes = grid.GetReachableNodes(GridSearches.GetReachableNodes(itemAction.searchType), startNode, itemAction.GetRange(), grid);
            foreach (Node node in reachableNodes) {
                node.GetActiveObject()?.SetTargetable(reachableNodes.Contains(node));
            }
            
            if (itemAction.searchType == GridSearchType.AllTilesWithCharacters 
                || itemAction.searchType == GridSearchType.AllCharactersInRangeFromAir) {
                return reachableNodes;
            }
                
            var visibleNodesFromTargetNode = grid.GetReachableNodes(GridSearches.GetReachableNodes(GridSearchType.LosVisibleIncluding), startNode, 5, grid);
            return reachableNodes.Intersect(visibleNodesFromTargetNode).ToList();
        }

        /// <summary>
        /// The clone is instantiated from the unit at the target node's world position, with the
        /// original's rotation and parent, and flagged IsClone. It is not added to units or passed
        /// through SetupUnit here.
        /// </summary>
        private IUnit OnUnitCloned(IUnit unit, Node atNode) {
            var toBeClonedUnit = (Unit) unit;
            var trns = toBeClonedUnit.transform;
            var cloneLocation = atNode.WorldPosition;
            var clone = Instantiate(toBeClonedUnit, cloneLocation, trns.rotation, trns.parent);
            clone.IsClone = true;
            clonedUnits.Add(clone);
            return clone;
        }

        /// <summary>
        /// A range change only needs a grid refresh here.
        /// </summary>
        private void OnUnitRangeReduction(int rangeReduction, Unit unit) {
            gridUI.UpdateVisuals();
        }

        public void SetPreTurnFinished() {
            PreTurnFinished?.Invoke();
        }

        protected void HalfCoverIndicatorUpdate(Node node) {
            OnHalfCoverIndicator?.Invoke(node);
        }
        
        public enum PlayerSelectedAction {
            Move,
            Attack,
            InteractAction,
            None
        }

        public enum PlayerTurnState{
            Waiting,
            Playing
        }
        
        /// <summary>
        /// Given to units as getGrid, so they read this player's grid field at the time of the
        /// call.
        /// </summary>
        private IGrid GetGrid() => grid;
    }
}
