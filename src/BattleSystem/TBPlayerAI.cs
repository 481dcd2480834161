/*
 * Runs a computer-controlled battle side: it wires each AI unit to this side's grid pathfinding
 * and target queries, chains unit turns by asking each newly selected unit to decide its action,
 * and closes the side's turn with a coroutine that spawns units on scheduled turns. SetupAiUnit
 * hands delegates to AIUnit, so units query the grid through this player rather than holding the
 * grid themselves. When no further unit can be selected, turnState becomes Waiting and
 * SpawnAndCloneCheck runs. It counts the turn, spawns copies of template units, moves queued
 * clones into units, then invokes postTurn. _turnCount, spawnUnitCounter and
 * spawningCinematicStopped are shared between that coroutine and its helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Utils;

namespace VeldeFen.Highwater.BattleSystem
{
    public class TBPlayerAI : TBPlayer
    {
        /// <summary>
        /// Cached yield instructions reused by WaitToReach, so its polling loops do not allocate a
        /// new instruction on every iteration.
        /// </summary>
        private static readonly WaitForSeconds _WAIT_INTERVAL = new WaitForSeconds(0.2f);
        private static readonly WaitForFixedUpdate _WAIT_FOR_FIXED_UPDATE = new WaitForFixedUpdate();

        /// <summary> Lists of the turns in which units will spawn.</summary>
        public List<int> spawningTurns = new List<int>();

        /// <summary>
        /// Maximum number of units picked for spawning in a spawning turn.
        /// </summary>
        public int spawnUnitsPerTurn;

        /// <summary>
        /// If set to 0, we do not spawn on a regular basis. When greater than zero and no
        /// spawning turns are listed, units spawn every that many turns.
        /// </summary>
        public int spawnOnEveryTurn;

        /// <summary>
        /// Serialized so Unity stores the list with the scene or prefab, but hidden from the
        /// Inspector; filled through AddAttackableProp.
        /// </summary>
        [SerializeField, HideInInspector]
        private List<Prop> attackableProps = new List<Prop>();

        /// <summary>
        /// Raised twice per spawned unit: with true before its entrance (sound, cinematic or
        /// walk-in), and with false after it has been set up and added to units.
        /// </summary>
        public event Action<Unit, bool> OnUnitSpawning;

        /// <summary>
        /// Set by the cinematic's stopped callback; SpawnAndCloneCheck clears it before playing and
        /// polls it every frame.
        /// </summary>
        private bool spawningCinematicStopped;

        /// <summary>
        /// Both overloads run the base setup first, then attach the AI delegates.
        /// </summary>
        protected override void SetupUnit(Unit unit)
        {
            base.SetupUnit(unit);
            SetupAiUnit(unit);
        }

        protected override void SetupUnit(Unit unit, Vector3 pos)
        {
            base.SetupUnit(unit, pos);
            SetupAiUnit(unit);
        }

        private void SetupAiUnit(Unit unit)
        {
            // Direct cast, so a unit on this side that is not an AIUnit throws
            // InvalidCastException here.
            AIUnit profile = (AIUnit)unit;
            profile.getEnemyUnits = GetEnemyUnits;
            profile.getNodeCoordinates = grid.FindNodeIndex;
            profile.getPathCost = GetPathCost;
            profile.getPathToTarget = GetPathToTarget;
            profile.getPathToNode = GetPathToNode;
            profile.getNearestPathToAttack = GetNearestPathToAttack;
            profile.getPathToTargetIgnoringObstacles = GetPathToTargetIgnoringObstacles;
            profile.getPathToNodeIgnoringObstacles = GetPathToNodeIgnoringObstacles;
            profile.getAttackableProps = GetAttackableProps;
            profile.getAllMovementReachableNodes = GetMovementReachableNodes;
            profile.GetAllNodes = GetAllNodes;
            // Before each move the unit reports its path, and the grid UI highlights the path's
            // final node.
            profile.OnStartMove += OnPreMovement;
        }

        private void OnPreMovement(List<Node> path) 
        {
            gridUI.MarkFinalNode(path);
        }

        /// <summary>
        /// Passes the level-goal callback to the units present now; units spawned later do not
        /// receive it from this call.
        /// </summary>
        public void SetLevelGoal(Action<LevelGoal, int> setLevelGoal) 
        {
            foreach(Unit unit in units)
            {
                (unit as AIUnit).OnLevelStarted(setLevelGoal);
            }
        }

        /// <summary>
        /// Clicks are never handled for the AI side; false reports the node click as unhandled.
        /// </summary>
        public override bool NodeClicked(Node node)
        {
            return false;
        }

        /// <summary>
        /// After a move the Attack action is preselected, so the unit's next decision starts from
        /// attacking at its new position.
        /// </summary>
        protected override void OnUnitMoveFinished(IUnit unit)
        {
            SelectAction(PlayerSelectedAction.Attack);
            ((AIUnit)unit).DecideOnNextAction();
        }

        /// <summary>
        /// The index check guards against an empty unit list or an index left out of range before
        /// deselecting the last unit.
        /// </summary>
        protected override void OnUnitTurnFinished(IUnit unit)
        {
            UnitTurnFinishEventTrigger();

            if (!SelectNextUnitAfterUnitTurnFinish())
            {
                if(units.Count > 0 && selectedUnitIndex >= 0 && selectedUnitIndex < units.Count) 
                {
                    units[selectedUnitIndex].SetSelected(false);
                }
                turnState = PlayerTurnState.Waiting;
                StartCoroutine(SpawnAndCloneCheck());
            }
            else
            {
                ((AIUnit)(units[selectedUnitIndex])).DecideOnNextAction();
            }
        }

        /// <summary>
        /// Starts at 0 and is incremented at the start of SpawnAndCloneCheck, so the first
        /// completed AI turn is turn 1.
        /// </summary>
        private int _turnCount;
        /// <summary>
        /// Only feeds the name suffix of spawned copies, keeping their names distinct within this
        /// side.
        /// </summary>
        private int spawnUnitCounter;

        /// <summary>
        /// fromPreTurn is true only when started by OnPreturnFinished, which relies on this
        /// coroutine to call SetPreTurnFinished at its end; a finished battle ends it before
        /// postTurn runs.
        /// </summary>
        private IEnumerator SpawnAndCloneCheck(bool fromPreTurn = false)
        {
            if (isBattleFinished)
                yield break;
            _turnCount++;

            if (IsSpawningTurn())
            {
                var pickedUnits = PickRandomUnitsForSpawn();
                foreach (var u in pickedUnits)
                {
                    AIUnit unit = u as AIUnit;
                    if (unit == null)
                        continue;

                    Node possibleStartingNode = grid.GetClosestNodeOnGrid(unit.WorldPos());
                    
                    // A template spawns only when its UnitsNeededForSpawn is positive, the side
                    // has fewer units than that number, and its grid node is available; for
                    // example with a value of 4 and 4 living units, it is skipped.
                    if (unit.UnitsNeededForSpawn <= 0 || units.Count >= unit.UnitsNeededForSpawn || !possibleStartingNode.IsAvailable())
                        continue;

                    spawnUnitCounter++;
                    // The template is copied, not moved, so it stays in spawningUnits and can be
                    // picked again on later turns.
                    var newUnit = Instantiate(unit, unit.transform.parent);
                    newUnit.gameObject.SetActive(true);
                    // For example a template named "Grunt" on the third spawn becomes "Grunt_#3".
                    newUnit.name = $"{unit.name}_#{spawnUnitCounter}";
                    var character = newUnit.GetComponent<ICharacter>();

                    OnUnitSpawning?.Invoke(newUnit, true);

                    if (!newUnit.SpawnSoundReference.IsNull)
                    {
                        SoundManager.Play3DEvent(newUnit.SpawnSoundReference, newUnit.transform);
                    }

                    if (newUnit.SpawningCinematic != null)
                    {
                        character.SwitchToTb();
                        
                        // Cleared before Play so a flag left set by an earlier spawn cannot end
                        // this wait at once.
                        spawningCinematicStopped = false;
                        CinematicUtils.BindTimelineObject(newUnit.SpawningCinematic, newUnit.transform.gameObject, "spawning_unit_track");
                        // The unit and the main camera are bound to tracks named in the timeline,
                        // and the loop below waits until the director reports stopped.
                        CinematicUtils.BindTimelineObject(newUnit.SpawningCinematic, Camera.main.gameObject, "Cinemachine Track");
                        newUnit.SpawningCinematic.Play();
                        newUnit.SpawningCinematic.stopped += OnSpawningCinematicFinished;

                        while (!spawningCinematicStopped)
                        {
                            yield return new WaitForEndOfFrame();
                        }
                        // Unsubscribed so a later stop of this director does not set the flag for
                        // another spawn.
                        newUnit.SpawningCinematic.stopped -= OnSpawningCinematicFinished;
                    }
                    else
                    {
                        // Without a cinematic the copy walks in from its own start point, or the
                        // side's default one, to the template's position; with neither, it stays
                        // where it was instantiated.
                        Transform startPosition = newUnit.SpawningStartPosition != null ? newUnit.SpawningStartPosition : DefaultSpawnPosition;
                        if(startPosition != null)
                        {
                            newUnit.gameObject.transform.position = startPosition.position;
                            Vector3 targetPos = unit.transform.position;
                            character.GoToPosition(targetPos, true);
                            yield return WaitToReach(character, targetPos, newUnit.transform.forward);
                        }
                        character.SwitchToTb();
                    }

                    // Positioned at the grid node closest to the template, which was checked as
                    // available above.
                    SetupUnit(newUnit, possibleStartingNode.WorldPosition);
                    units.Add(newUnit);
                    SetUnitCreated(newUnit);

                    OnUnitSpawning?.Invoke(newUnit, false);
                }
            }

            // Walks backwards because each Remove shrinks clonedUnits, and removing from the end
            // keeps the earlier indices valid.
            for (int c = clonedUnits.Count - 1; c >= 0; c--)
            {
                Unit toSpawn = clonedUnits[c];
                SetupUnit(toSpawn);
                units.Add(toSpawn);
                SetUnitCreated(toSpawn);
                clonedUnits.Remove(toSpawn);
            }

            // Invoked whether or not anything spawned this turn.
            postTurn.Invoke();

            if (fromPreTurn)
            {
                SetPreTurnFinished();
            }
        }

        private void OnSpawningCinematicFinished(PlayableDirector obj)
        {
            spawningCinematicStopped = true;
        }

        /// <summary>
        /// Polls every 0.2 s until the character is within 0.5 units horizontally of the goal, then
        /// turns it toward forwardOrientation by at most pi radians per second of fixed time, so a
        /// half turn takes about one second. Then it waits for any remaining path before stopping
        /// the character.
        /// </summary>
        private IEnumerator WaitToReach(ICharacter character, Vector3 goalPosition, Vector3 forwardOrientation) 
        {
            Transform characterTransform = character.GetTransform();
            while (!GeometryUtils.AreCloseEnoughHorizontally(characterTransform.position, goalPosition, 0.5f))
            {
                yield return _WAIT_INTERVAL;
            }
            
            // The loop ends once the remaining angle is 1 degree or less.
            while(Mathf.Abs(GeometryUtils.GetAngle180(Vector3.SignedAngle(characterTransform.forward, forwardOrientation, Vector3.up))) > 1) 
            {
                Vector3 newRotation = Vector3.RotateTowards(characterTransform.forward, forwardOrientation, Mathf.PI * Time.fixedDeltaTime, 0);
                characterTransform.rotation = Quaternion.LookRotation(newRotation);
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            while (character.HasPath())
                yield return _WAIT_FOR_FIXED_UPDATE;
            character.Stop();
        }

        #region Private methods

        /// <summary>
        /// With no listed turns and spawnOnEveryTurn of 3, turns 3, 6, 9 and so on spawn. Listed
        /// turns are removed once they fire, so each fires once, and after the list empties the
        /// every-N rule applies if spawnOnEveryTurn is positive.
        /// </summary>
        private bool IsSpawningTurn()
        {
            var initializeTurn = false;

            if (spawningTurns.Count == 0 && spawnOnEveryTurn > 0)
            {
                if (_turnCount % spawnOnEveryTurn == 0)
                {
                    initializeTurn = true;
                }
            }
            else if (spawningTurns.Contains(_turnCount))
            {
                initializeTurn = true;
                spawningTurns.Remove(_turnCount);
            }

            return initializeTurn;
        }

        private List<Unit> PickRandomUnitsForSpawn()
        {
            var pickedUnits = new List<Unit>();
            var pickedUnitsCount = 0;

            var lastRandomUnitIndex = -1;
            var randomUnitIndex = 0;

            // Templates standing on a disabled tile are dropped from spawningUnits for good, not
            // just for this turn.
            spawningUnits.RemoveAll(s => grid.GetClosestNodeOnGrid(s.WorldPos()).TileCharacteristics.disabled);
            var usableSpawningUnits = new List<Unit>();
            usableSpawningUnits.AddRange(spawningUnits);
            // Templates whose node already holds an object are left out of this copy, which only
            // sets how many picks are made; each pick below draws from all of spawningUnits.
            usableSpawningUnits.RemoveAll(s => grid.GetClosestNodeOnGrid(s.WorldPos()).GetActiveObject() != null);
            
            usableSpawningUnits.ForEach(_ =>
            {
                if (pickedUnitsCount >= spawnUnitsPerTurn) return;

                var retryCounter = 0;
                // Up to 5 redraws avoid picking the same index twice in a row; duplicates are
                // still possible, and with a single template every pick is that template.
                randomUnitIndex = UnityEngine.Random.Range(0, spawningUnits.Count);
                while (randomUnitIndex == lastRandomUnitIndex && retryCounter < 5)
                {
                    randomUnitIndex = UnityEngine.Random.Range(0, spawningUnits.Count);
                    retryCounter++;
                }

                lastRandomUnitIndex = randomUnitIndex;
                var randomUnit = spawningUnits[randomUnitIndex];

                pickedUnits.Add(randomUnit);
                pickedUnitsCount++;
            });

            return pickedUnits;
        }

        #endregion

        #region Ai methods

        /// <summary>
        /// Collects the living units of every enemy team, leaving out spawn templates and the unit
        /// whose CharacterId equals the listed string.
        /// </summary>
        private List<IUnit> GetEnemyUnits()
        {
            var allEnemyUnits = enemyTeams.SelectMany(t => t.units).ToList();
            var enemyUnits = new List<IUnit>();
            foreach (var u in allEnemyUnits)
            {
                if (!u.IsDead && !spawningUnits.Contains(u) && u.CharacterId != "Party/Train Teenager")
                {
                    enemyUnits.Add(u);
                }
            }

            return enemyUnits;
        }

        private List<IActiveObject> GetAttackableProps()
        {
            // Props that are not IAttackable are always kept; attackable ones are kept only while
            // not destroyed.
            return attackableProps.Cast<IActiveObject>().Where(P =>
            {
                if (P is IAttackable)
                {
                    var p = P as IAttackable;
                    return (p != null && !p.IsDestroyed);
                }

                return true;
            })
            .ToList();
        }

        public void AddAttackableProp(Prop prop)
        {
            attackableProps.Add(prop);
        }

        private int GetPathCost(List<Node> path)
        {
            var pathCost = grid.GetPathCost(path);
            // The float cost is truncated, for example 7.8 becomes 7, and an infinite cost becomes
            // int.MaxValue so unreachable paths compare as the most expensive.
            return (!float.IsInfinity(pathCost)) ? (int) pathCost : int.MaxValue;
        }

        /// <summary>
        /// Only a node holding an active object has a path; the path ends on the cheapest reachable
        /// available neighbour, or is null if there is none.
        /// </summary>
        private List<Node> GetPathToTarget(IUnit unit, Node node)
        {
            List<Node> pathToTarget = null;
            if (node.GetActiveObject() != null)
            {
                for (var i = 0; i < node.Neighbours.Length; i++)
                {
                    var n = node.Neighbours[i];
                    if (n == null || !n.IsAvailable()) continue;

                    // Don't ignore obstacles since this is for the movement before the actual attack.
                    var newPath = grid.GetPath(unit.currentNode, n, 100000, false, false);
                    if (newPath == null) continue;

                    if (pathToTarget == null || grid.GetPathCost(pathToTarget) > grid.GetPathCost(newPath))
                    {
                        pathToTarget = newPath;
                    }
                }
            }

            return pathToTarget;
        }

        private List<Node> GetPathToNode(IUnit unit, Node node)
        {
            return grid.GetPath(unit.currentNode, node, 100000, false, false);
        }

        /// <summary>
        /// The search radius is the unit's movement points for melee or charge actions and the
        /// action's range otherwise. The window is clamped to the grid, so origin (5,5) with radius
        /// 3 covers rows and columns 2 to 8, 49 nodes.
        /// </summary>
        private List<Node> GetNearestPathToAttack(IUnit unit, Node node)
        {
            var priorityAction = (unit as AIUnit).GetPriorityAction();
            if (priorityAction == null) priorityAction = (unit as Unit).AttackActions[0] as AttackItemAction;

            int pathLength = unit.GetMovementPoints();
            if (priorityAction != null && !(priorityAction is MeleeItemAction) && !(priorityAction is ChargeItemAction))
            {
                pathLength = priorityAction.GetRange();
            }

            var origin = grid.FindNodeIndex(unit.currentNode);
            var startRow = Math.Max(0, origin.Item1 - pathLength);
            var startCol = Math.Max(0, origin.Item2 - pathLength);
            var endRow = Math.Min(origin.Item1 + pathLength + 1, grid.Width);
            var endCol = Math.Min(origin.Item2 + pathLength + 1, grid.Lenght);

            var ableToAttackNodes = new List<Node>();
            for (var row = startRow; row < endRow; row++)
            {
                for (var col = startCol; col < endCol; col++)
                {
                    ableToAttackNodes.Add(grid.GetNode(row, col));
                }
            }

            List<Node> pathToAttack = null;
            var minDist = float.MaxValue;
            foreach (var n in ableToAttackNodes)
            {
                // A candidate qualifies when the target node lies within the action's range from
                // it, using the action's own search type.
                var reachables = grid.GetReachableNodes(GridSearches.GetReachableNodes(priorityAction.searchType),
                    n, priorityAction.GetRange(), grid);
                if (!reachables.Contains(node)) continue;
                // The unit's current node is skipped, so a path is returned only when the unit has
                // to move.
                if (n == unit.currentNode) continue;

                var newPath = grid.GetPath(unit.currentNode, n, 10000, false, false);
                if (newPath == null) continue;

                // Chooses the candidate nearest in a straight line to the unit, not the one with
                // the cheapest path; null is returned when no candidate is reachable.
                var dist = Vector3.Distance(newPath[newPath.Count - 1].WorldPosition, unit.currentNode.WorldPosition);
                if (dist < minDist)
                {
                    minDist = dist;
                    pathToAttack = newPath;
                }
            }

            return pathToAttack;
        }

        /// <summary>
        /// Same selection as GetPathToTarget, but the pathfinding ignores obstacles.
        /// </summary>
        private List<Node> GetPathToTargetIgnoringObstacles(IUnit unit, Node node)
        {
            List<Node> pathToTarget = null;
            if (node.GetActiveObject() != null)
            {
                for (int i = 0; i < node.Neighbours.Length; i++)
                {
                    var n = node.Neighbours[i];
                    if (n == null || !n.IsAvailable()) continue;

                    List<Node> newPath = grid.GetPathIgnoringObstales(unit.currentNode, n, 100000, false, false);
                    if (newPath == null) continue;

                    if (pathToTarget == null || grid.GetPathCost(pathToTarget) > grid.GetPathCost(newPath))
                    {
                        pathToTarget = newPath;
                    }
                }
            }

            return pathToTarget;
        }

        /// <summary>
        /// Unlike the target version this does not require an object on the node, and the path ends
        /// on the cheapest neighbour, never on the node itself.
        /// </summary>
        private List<Node> GetPathToNodeIgnoringObstacles(IUnit unit, Node node)
        {
            List<Node> pathToTarget = null;
            for (int i = 0; i < node.Neighbours.Length; i++)
            {
                var n = node.Neighbours[i];
                if (n == null || !n.IsAvailable()) continue;

                List<Node> newPath = grid.GetPathIgnoringObstales(unit.currentNode, n, 100000, false, false);
                if (newPath == null) continue;

                if (pathToTarget == null || grid.GetPathCost(pathToTarget) > grid.GetPathCost(newPath))
                {
                    pathToTarget = newPath;
                }
            }

            return pathToTarget;
        }

        private List<Node> GetMovementReachableNodes(Node origin, GridSearchType searchType, int range )
        {
            return grid.GetReachableNodes(GridSearches.GetReachableNodes(searchType), origin, range, grid);
        }

        private List<Node> GetAllNodes()
        {
            return grid.GetAllNodes().ToList();
        }


        #endregion

        /// <summary>
        /// Starts the side's turn from the first unit. If no unit can be selected, the spawn
        /// coroutine runs with fromPreTurn true and signals the pre-turn end when it completes;
        /// otherwise the selected unit decides and the pre-turn end is signalled at once.
        /// </summary>
        public override void OnPreturnFinished()
        {
            turnState = PlayerTurnState.Playing;
            selectedUnitIndex = 0;
            if (!SelectUnitOnTurnStart())
            {
                if (units.Count > 0 && selectedUnitIndex >= 0 && selectedUnitIndex < units.Count)
                {
                    units[selectedUnitIndex].SetSelected(false);
                }
                turnState = PlayerTurnState.Waiting;
                StartCoroutine(SpawnAndCloneCheck(true));
            }
            else
            {
                (units[selectedUnitIndex] as AIUnit)?.DecideOnNextAction();
                SetPreTurnFinished();
            }
        }
    }
}
