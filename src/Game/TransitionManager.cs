/*
 * Moves a scene from free exploration into a turn-based battle and back, and saves whether that
 * battle has started or finished. A battle begins when the player enters the trigger collider,
 * when Start finds a battle in progress in the save or a pending reload, or through the public
 * calls; an optional dialog or cinematic can come before InitiateBattle. StartBattle walks the
 * characters to their grid positions and counts the moves still running in commandToFinish, while
 * StartBattleImmediately places them directly. A game result either ends the battle through
 * EndBattle and FinishBattle or restarts it through the static ReloadBattle event. Static fields
 * carry the pending battle, the party list and the boat position across that reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.Dialog;
using VeldeFen.Library.Utils;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace VeldeFen.Highwater.Game
{
    /// <summary>
    /// Needs a BoxCollider because that collider is the trigger that starts the battle. It is
    /// disabled once the battle has started or finished so it cannot fire again. The started and
    /// finished flags are saved under a key built from the scene name and the battle manager's
    /// name.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class TransitionManager : Saver
    {
        /// <summary>
        /// Character ids from the human player's starting positions, plus the boat pusher when its
        /// character has a unit. The list is rebuilt each time a battle starts or is restored in
        /// Awake, and it is static, so it outlives a scene reload.
        /// </summary>
        public static List<string> partyCharactersInBattle = new();
        [SerializeField] bool skipSaveOnEnd = false;
        /// <summary>
        /// Raised with Cinematic, PreparingForBattle, Battle or Realtime as the flow moves from one
        /// phase to the next.
        /// </summary>
        public static event Action<GameState> OnGameStateChanged;
        /// <summary>
        /// Raised by RestartBattle only after SHOULD_LOAD_BATTLE and pendingBattleName are set, so
        /// a manager created after a reload can match them in Start.
        /// </summary>
        public static event Action ReloadBattle;
        /// <summary>
        /// Static flag meaning a battle should resume on load. It is set when a battle starts or
        /// restarts, and cleared on a win or by ResetBattleValuesForced.
        /// </summary>
        public static bool SHOULD_LOAD_BATTLE = false;
        public static string pendingBattleName;
        /// <summary>
        /// Number of starting positions for the human player in the current battle, or 0 when there
        /// is no human player; IsPartialPartyInBattle compares against it.
        /// </summary>
        public static int pendingBattlePlayerUnitCount;
        /// <summary>
        /// Lua condition checked by OnTriggerEnter; entering the trigger starts the battle only
        /// while this evaluates true.
        /// </summary>
        [Header("Condition to start battle"), LuaConditionsWizardAttribute()] 
        [SerializeField] private string battleCondition;
        [SerializeField] public BattleSystem.BattleSystem battleSystem;
        /// <summary>
        /// When set, Start calls TriggerStart at once instead of waiting for the player to enter
        /// the trigger.
        /// </summary>
        [SerializeField] private bool triggerImmediately;
        /// <summary>
        /// When set, FinishBattle runs the interaction of the first LoadSceneArea it finds in the
        /// scene.
        /// </summary>
        [SerializeField] private bool startNextSceneImmediately;
        /// <summary>
        /// The dialog takes precedence over beforeBattleCinematic. When either one is set,
        /// TriggerStart plays it instead of calling InitiateBattle directly.
        /// </summary>
        [SerializeField] private DialogResponder beforeBattleStory;
        [SerializeField] private CinematicPlayer beforeBattleCinematic;
        [Space]
        [SerializeField] private CinematicPlayer loopBeforeBattle;
        /// <summary>
        /// When set, the loop stops as soon as the pre-battle dialog or cinematic starts, rather
        /// than later when InitiateBattle runs.
        /// </summary>
        [SerializeField] private bool stopLoopInstant;
        /// <summary>
        /// Lua condition that gates both afterBattleStory and afterBattleCinematic; when it is
        /// false, EndBattle goes straight to FinishBattle.
        /// </summary>
        [Header("After battle"), LuaConditionsWizard()] 
        [SerializeField] private string afterBattleStoryCondition;
        [SerializeField] private DialogResponder afterBattleStory;
        [SerializeField] private CinematicPlayer afterBattleCinematic;
        /// <summary>
        /// Lua script run once after a won battle, before any after-battle story.
        /// </summary>
        [LuaScriptWizard()] 
        [SerializeField] private string onBattleSuccess;

        private Collider myCollider;
        /// <summary>
        /// Number of characters still walking or turning toward their starting positions.
        /// SendCharacterCommand increments it, each WaitToReach decrements it, and MoveCharacters
        /// waits until it is back to 0.
        /// </summary>
        private int commandToFinish;
        
        [SerializeField] public UnityEvent OnTranstiionManagerAwake;
        [SerializeField] public UnityEvent OnCharactersReachedPosition;
        [SerializeField] public UnityEvent onBattleStart;
        [SerializeField] public UnityEvent onBattleEnded;
        /// <summary>
        /// Invoked two frames after onBattleEnded, followed by a second save.
        /// </summary>
        [SerializeField] public UnityEvent onBattleEndedDelayed;

        /// <summary>
        /// Makes Start begin the battle instantly, whatever the saved state says.
        /// </summary>
        [SerializeField] private bool overrideStartBattle;
        
        /// <summary>
        /// Started-and-not-finished means a battle is in progress; RecordData and ApplyData persist
        /// this pair.
        /// </summary>
        private bool hasBattleStarted;
        private bool hasBattleFinished;
        
        /// <summary>
        /// Lua condition used in ApplyData: when the battle is already finished, every non-human
        /// player is deactivated while this condition holds.
        /// </summary>
        [Header("Condition disable enemy team"), LuaConditionsWizard()] 
        [SerializeField] private string disableEnemyAfterBattleCondition;
        
        /// <summary>
        /// Assigned as DefaultSpawnPosition to every player when the battle starts.
        /// </summary>
        [Header("Spawning")] [SerializeField] private Transform defaultSpawnStartPosition;

        /// <summary>
        /// Shared wait objects, so the polling coroutines do not allocate a new one on every tick.
        /// </summary>
        private static readonly WaitForSeconds _WAIT_INTERVAL = new(0.2f);
        private static readonly WaitForFixedUpdate _WAIT_FOR_FIXED_UPDATE = new();
        /// <summary>
        /// Set by InitiateBattleAndSave. When it is true by the time Start runs, Start only
        /// subscribes to events and starts nothing.
        /// </summary>
        private bool isMultipleManager;

        public override void Awake()
        {
            TryGetComponent(out myCollider);
            // Restores the started and finished flags from the current save before anything else
            // reads them.
            ApplyData(SaveSystem.currentSavedGameData.GetData(key));
            // A battle that has already started or ended must not be triggered again by walking
            // into the collider.
            if (hasBattleStarted || hasBattleFinished)
            {
                myCollider.enabled = false;
            }

            // The save was taken mid-fight, so the battle is marked for reload. The static party
            // data that StartBattle would normally fill is rebuilt here from the human starting
            // positions.
            if (hasBattleStarted && !hasBattleFinished)
            {
                TransitionManager.SHOULD_LOAD_BATTLE = true;
                pendingBattlePlayerUnitCount = battleSystem.BattleManager.Players
                    .Find(p => p is TBPlayerHuman)?.startingPositions?.Count ?? 0;
                partyCharactersInBattle.Clear();
                battleSystem.BattleManager.Players
                    .Find(p => p is TBPlayerHuman)?.startingPositions?
                    .ForEach(s => partyCharactersInBattle.Add(s.character));

                // The boat pusher counts as a party member only if its pooled character has a
                // unit.
                if (CharactersPool.GetCharacter(battleSystem.BattleManager.boatPusherPosition.character)?.Unit != null)
                {
                    partyCharactersInBattle.Add(battleSystem.BattleManager.boatPusherPosition.character);
                }
            }
            // Runs after the flags are restored, so battle-only mode stops every manager's
            // pre-battle loop regardless of saved state.
            UnlockAllCharactersInBattleOnly();
            OnTranstiionManagerAwake?.Invoke();
        }
        
        private void Start()
        {
            // Subscribes before the early return, so a multiple manager still reacts to results
            // and restarts.
            GameresultScreen.OnGameResult += OnGameResult;
            IngameMenu.OnRestartBattle += OnRestartBattle;

            if (isMultipleManager)
            {
                return;
            }

            // Starts instantly when forced, when the save shows a battle in progress, or when a
            // restart reload names this battle. For example, a pendingBattleName of Harbor only
            // starts the manager whose BattleManager.battleName is Harbor.
            if (overrideStartBattle || hasBattleStarted || 
                (TransitionManager.SHOULD_LOAD_BATTLE && pendingBattleName == battleSystem.BattleManager.battleName))
            {
                StartBattleInstant();
                return;
            }
            
            if (triggerImmediately)
            {
                TriggerStart();
            }
        }
        
        /// <summary>
        /// In battle-only mode, stops the pre-battle loop of every TransitionManager in the scene,
        /// not just this one.
        /// </summary>
        private void UnlockAllCharactersInBattleOnly()
        {
            if (SceneLoaderController.BATTLE_ONLY)
            {
                FindObjectsOfType<TransitionManager>().ToList().ForEach(c =>
                {
                    if (c.loopBeforeBattle != null)
                    {
                        c.StopLoopBeforeBattle();
                    }
                });
            }
        }

        /// <summary>
        /// Load and restart path: places units directly instead of walking them there, and restores
        /// the boat position recorded before a restart.
        /// </summary>
        public void StartBattleInstant()
        {
            if (myCollider != null)
            {
                myCollider.enabled = false;
            }
            StopLoopBeforeBattle();
            // For a finished battle the collider and the loop are still shut off; only the battle
            // itself is skipped.
            if (hasBattleFinished)
            {
                return;
            }

            battleSystem.SetCameraAfterRestart();
            RepositionBoat();
            StartCoroutine(StartBattleImmediately());
        }

        private void StopLoopBeforeBattle()
        {
            if (loopBeforeBattle != null)
            {
                loopBeforeBattle.StopWithAwakeOverride();
            }
        }

        public void TriggerStart()
        {
            myCollider.enabled = false;
            if (hasBattleFinished)
            {
                return;
            }

            // The dialog and cinematic branches do not start the battle inside this method.
            if (beforeBattleStory != null)
            {
                if (stopLoopInstant)
                {
                    StopLoopBeforeBattle();
                }
                OnGameStateChanged?.Invoke(GameState.Cinematic);
                beforeBattleStory.StartDialogManually();
            }
            else if (beforeBattleCinematic != null)
            {
                if (stopLoopInstant)
                {
                    StopLoopBeforeBattle();
                }
                OnGameStateChanged?.Invoke(GameState.Cinematic);
                beforeBattleCinematic.Play();
            }
            else
            {
                InitiateBattle();
            }
            
            // The flags are set and the game saved even when only the story has started, so a
            // reload during that story resumes the battle through StartBattleInstant.
            TransitionManager.SHOULD_LOAD_BATTLE = true;
            hasBattleFinished = false;
            hasBattleStarted = true;
            SaveSystemValues.SaveGame();
        }

        /// <summary>
        /// Clears the flags without saving; the next save records the battle as not started.
        /// </summary>
        public void ResetBattleValuesForced()
        {
            TransitionManager.SHOULD_LOAD_BATTLE = false;
            hasBattleFinished = false;
            hasBattleStarted = false;
        }

        public void InitiateBattle()
        {
            StopLoopBeforeBattle();
            StartCoroutine(StartBattle());
        }
        
        /// <summary>
        /// Same as InitiateBattle, but it also records the battle as started, sets
        /// isMultipleManager and saves.
        /// </summary>
        public void InitiateBattleAndSave()
        {
            InitiateBattle();
            TransitionManager.SHOULD_LOAD_BATTLE = true;
            isMultipleManager = true;
            hasBattleFinished = false;
            hasBattleStarted = true;
            SaveSystemValues.SaveGame();
        }
        
        void OnDestroy()
        {
            GameresultScreen.OnGameResult -= OnGameResult;
            IngameMenu.OnRestartBattle -= OnRestartBattle;
        }

        /// <summary>
        /// Acts only for the battle in progress, so other managers in the scene ignore the result.
        /// A loss restarts the battle. A win records completion and clears the pending reload
        /// before EndBattle runs.
        /// </summary>
        private void OnGameResult(bool isWin)
        {
            if (!HaveActiveBattle())
            {
                return;
            }
            
            if (!isWin)
            {
                RestartBattle();
                return;
            }

            hasBattleStarted = false;
            hasBattleFinished = true;
            TransitionManager.SHOULD_LOAD_BATTLE = false;
            pendingBattleName = "";
            StartCoroutine(EndBattle());
        }

        private bool HaveActiveBattle()
        {
            return hasBattleStarted && !hasBattleFinished;
        }

        private void OnRestartBattle()
        {
            if (!HaveActiveBattle())
            {
                return;
            }
            RestartBattle();
        }

        /// <summary>
        /// The flags and the boat position are stored before ReloadBattle fires, because
        /// StartBattleInstant reads them after the reload.
        /// </summary>
        private void RestartBattle()
        {
            TransitionManager.SHOULD_LOAD_BATTLE = true;
            TransitionManager.pendingBattleName = battleSystem.BattleManager.battleName;
            RecordBoatPosition();
            ReloadBattle?.Invoke();
        }

        /// <summary>
        /// Vector3.zero means no position has been recorded, so a boat that is actually at the
        /// origin is not restored.
        /// </summary>
        private static Vector3 _BOAT_POSITION = Vector3.zero;
        
        /// <summary>
        /// Uses the recorded position once and then resets it to zero, so later starts leave the
        /// boat where it is.
        /// </summary>
        private static void RepositionBoat()
        {
            if (_BOAT_POSITION == Vector3.zero)
            {
                return;
            }

            var boat = FindObjectOfType<BoatController>();
            if (boat != null)
            {
                boat.transform.position = _BOAT_POSITION;
            }
            _BOAT_POSITION = Vector3.zero;

        }

        private static void RecordBoatPosition()
        {
            var boat = FindObjectOfType<BoatController>();
            if (boat != null)
            {
                _BOAT_POSITION = boat.transform.position;
            }
        }

        /// <summary>
        /// Compares the party size plus one with the human starting-position count. For example, 3
        /// party members against 4 positions returns false, while 3 against 3 returns true.
        /// </summary>
        public static bool IsPartialPartyInBattle(List<BaseCharacter> party)
        {
            return (party.Count + 1) != TransitionManager.pendingBattlePlayerUnitCount;
        }

        /// <summary>
        /// Collects the units that return to realtime: the alive units from the pool plus every
        /// non-AI unit under the human player, with no duplicates.
        /// </summary>
        IEnumerator EndBattle()
        {
            battleSystem.BattleManager.EndBattle();
            
            List<Unit> unitsToReturnToRT = battleSystem.BattleManager.GetAliveUnitsPool();

            // Units with this character id are dropped when the Lua variable SuicidalAlive is
            // false.
            unitsToReturnToRT.RemoveAll(u => u.CharacterId == "Enemy/Suicidal Guard" && DialogueLua.GetVariable("SuicidalAlive").asBool == false);

            // Passing true to GetComponentsInChildren includes inactive children, so inactive
            // party units are returned too.
            battleSystem.BattleManager.GetHumanPlayer().gameObject.GetComponentsInChildren<Unit>(true)
                .Where(c => !(c is AIUnit)).ToList()
                .ForEach(ch =>
                {
                    if (!unitsToReturnToRT.Contains(ch))
                    {
                        unitsToReturnToRT.Add(ch);
                    }
                });
            
            for (var i = 0; i < unitsToReturnToRT.Count; i++)
            {
                if (unitsToReturnToRT[i].TryGetComponent(out BaseCharacter bc))
                {
                    bc.SwitchToRt();
                    // Characters flagged ScheduleDestroy are switched back to realtime first and
                    // then killed.
                    if (bc.ScheduleDestroy)
                    {
                        bc.Unit.KillUnit(false);
                    }
                }
            }

            SetPositionsToResurrectedUnits(unitsToReturnToRT);
            
            // Turns the battle camera off, then waits 0.2 seconds before running the success
            // script and choosing an after-battle story.
            battleSystem.BattleManager.BattleCamera.Activate(false);
            yield return _WAIT_INTERVAL;
            if (!string.IsNullOrWhiteSpace(onBattleSuccess))
            {
                Lua.Run(onBattleSuccess);
            }

            // The dialog is preferred over the cinematic, and both need afterBattleStoryCondition.
            // Only the final branch calls FinishBattle directly.
            if (afterBattleStory != null && Lua.IsTrue(afterBattleStoryCondition))
            {
                OnGameStateChanged?.Invoke(GameState.Cinematic);
                afterBattleStory.StartDialogManually();
            }
            else if (afterBattleCinematic && Lua.IsTrue(afterBattleStoryCondition))
            {
                OnGameStateChanged?.Invoke(GameState.Cinematic);
                afterBattleCinematic.Play();
            }
            else
            {
                FinishBattle();
            }
        }
        
        /// <summary>
        /// Public, so it can be called from outside as well as from EndBattle. Unless skipSaveOnEnd
        /// is set, the game is saved here and again in DelayFinishBattle.
        /// </summary>
        public void FinishBattle()
        {
            onBattleEnded?.Invoke();
            OnGameStateChanged?.Invoke(GameState.Realtime);
            
            StartCoroutine(DelayFinishBattle());
            
            if (!skipSaveOnEnd)
            {
                SaveSystemValues.SaveGame();
            }
            
            if (startNextSceneImmediately)
            {
                var lsa = FindObjectOfType<LoadSceneArea>();
                if (lsa != null)
                {
                    lsa.ExecuteInteraction();
                }
            }
        }

        /// <summary>
        /// Waits for two end-of-frame yields before the delayed event and the second save.
        /// </summary>
        private IEnumerator DelayFinishBattle()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            onBattleEndedDelayed?.Invoke();

            if (!skipSaveOnEnd)
            {
                SaveSystemValues.SaveGame();
            }
        }

        /// <summary>
        /// Only colliders tagged Player start the battle, and only while battleCondition holds.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player") && Lua.IsTrue(battleCondition))
            {
                TriggerStart();
            }
        }

        /// <summary>
        /// Walks the characters in and waits for all of them, then rebuilds the party data. It then
        /// starts the battle manager and switches to the Battle state after a 0.2 second wait.
        /// </summary>
        private IEnumerator StartBattle()
        {
            onBattleStart?.Invoke();
            OnGameStateChanged?.Invoke(GameState.PreparingForBattle);
            battleSystem.BattleManager.BattleCamera.Activate(true);
            // Reset before MoveCharacters so that the wait loop counts only this round of moves.
            commandToFinish = 0;
            yield return StartCoroutine(MoveCharacters());
            pendingBattlePlayerUnitCount = battleSystem.BattleManager.Players
                .Find(p => p is TBPlayerHuman)?.startingPositions?.Count ?? 0;
            partyCharactersInBattle.Clear();
            battleSystem.BattleManager.Players
                .ForEach(p =>
                {
                    if (p is TBPlayerHuman)
                    {
                        p.startingPositions?.ForEach(s => partyCharactersInBattle.Add(s.character));
                    }
                    
                    p.DefaultSpawnPosition = defaultSpawnStartPosition;
                });
            battleSystem.BattleManager.Players
                .Find(p => p is TBPlayerHuman)?.startingPositions?
                .ForEach(s => partyCharactersInBattle.Add(s.character));
            if (CharactersPool.GetCharacter(battleSystem.BattleManager.boatPusherPosition.character)?.Unit != null)
            {
                partyCharactersInBattle.Add(battleSystem.BattleManager.boatPusherPosition.character);
            }

            battleSystem.BattleManager.StartBattle();
            yield return _WAIT_INTERVAL;
            OnGameStateChanged?.Invoke(GameState.Battle);

            hasBattleStarted = true;
        }

        /// <summary>
        /// Rebuilds each player's unit list from its starting positions, in order. The boat pusher
        /// is moved but is not added to any list.
        /// </summary>
        IEnumerator MoveCharacters()
        {
            foreach (TBPlayer p in battleSystem.BattleManager.Players)
            {
                p.units.Clear();
                foreach (BattlePosition startingPosition in p.startingPositions)
                {
                    var character = SendCharacterCommand(startingPosition);
                    p.units.Add(character.Unit);
                }
            }
            if (battleSystem.BattleManager.boatPusher != null)
            {
                SendCharacterCommand(battleSystem.BattleManager.boatPusherPosition);
            }
            
            // Polls every 0.2 seconds until each running WaitToReach has decremented the counter.
            while (commandToFinish != 0)
            {
                yield return _WAIT_INTERVAL;
            }
            OnCharactersReachedPosition?.Invoke();
        }

        /// <summary>
        /// Returns the character for the position. On a flooded sunken tile it only sets the
        /// orientation: the character is neither moved nor counted, so MoveCharacters does not wait
        /// for it.
        /// </summary>
        private ICharacter SendCharacterCommand(BattlePosition startingPosition)
        {
            var character = CharactersPool.GetCharacter(startingPosition.character);
            Node gridNode = battleSystem.BattleManager.GetBattleBoard().grid.GetNode(startingPosition.i, startingPosition.j);
            Vector3 position = gridNode.WorldPosition;
            var orientation = startingPosition.orientation;
            if (gridNode.TileCharacteristics.flooded && gridNode.tileLevel == TileLevel.Sunken)
            {
                character.Unit.SetStartOrientation((int)orientation);
                return character;
            }

            // Companions stop following, so they are not pulled away from their battle position.
            if (character is CompanionCharacterController controller)
            {
                controller.ShouldFollow = false;
            }

            // Counted before the move starts; the matching WaitToReach removes the count once the
            // character has arrived and turned.
            commandToFinish++;
            
            character.DisableAvoidance();
            character.StopDialogPositionMovement();
            character.GoToPosition(position, true);
            character.Unit.SetStartOrientation((int)orientation);
            StartCoroutine(WaitToReach(character, position, battleSystem.BattleManager.GetBattleBoard().GetForwardForOrientation((int)orientation)));
            return character;
        }

        /// <summary>
        /// Placement path used on load and restart. It saves only if no battle was already flagged
        /// for loading, so resuming a saved battle does not save again.
        /// </summary>
        private IEnumerator StartBattleImmediately()
        {
            onBattleStart?.Invoke();
            OnGameStateChanged?.Invoke(GameState.PreparingForBattle);
            battleSystem.BattleManager.BattleCamera.Activate(true, true);
            foreach (var p in battleSystem.BattleManager.Players)
            {
                p.units.Clear();
                foreach (var startingPosition in p.startingPositions)
                {
                    var character = SetCharacterAtPosition(startingPosition);
                    p.units.Add(character.Unit);
                }

                p.DefaultSpawnPosition = defaultSpawnStartPosition;
            }

            if (battleSystem.BattleManager.boatPusher != null)
            {
                SetCharacterAtPosition(battleSystem.BattleManager.boatPusherPosition);
            }

            yield return _WAIT_INTERVAL;
            
            pendingBattlePlayerUnitCount = battleSystem.BattleManager.Players
                .Find(p => p is TBPlayerHuman)?.startingPositions?.Count ?? 0;
            partyCharactersInBattle.Clear();
            battleSystem.BattleManager.Players
                .Find(p => p is TBPlayerHuman)?.startingPositions?
                .ForEach(s => partyCharactersInBattle.Add(s.character));
            if (CharactersPool.GetCharacter(battleSystem.BattleManager.boatPusherPosition.character)?.Unit != null)
            {
                partyCharactersInBattle.Add(battleSystem.BattleManager.boatPusherPosition.character);
            }
            battleSystem.BattleManager.StartBattle();
            yield return _WAIT_INTERVAL;
            OnGameStateChanged?.Invoke(GameState.Battle);
            var shouldSaveGame = !TransitionManager.SHOULD_LOAD_BATTLE;
            TransitionManager.SHOULD_LOAD_BATTLE = true;
            hasBattleFinished = false;
            hasBattleStarted = true;

            if (shouldSaveGame)
            {
                SaveSystemValues.SaveGame();
            }
        }

        
        /// <summary>
        /// Places the character directly, unlike SendCharacterCommand. There is no sunken-tile
        /// check and the counter is not touched.
        /// </summary>
        private ICharacter SetCharacterAtPosition(BattlePosition startingPosition)
        {
            var character = CharactersPool.GetCharacter(startingPosition.character);
            Node gridNode = battleSystem.BattleManager.GetBattleBoard().grid.GetNode(startingPosition.i, startingPosition.j);
            Vector3 position = gridNode.WorldPosition;
            var orientation = startingPosition.orientation;
            character.SetPosition(position);
            character.Unit.SetStartOrientation((int)orientation);
            return character;
        }
        
        /// <summary>
        /// Works in three phases. It polls until the character is horizontally close to the goal.
        /// It then turns the character toward the goal direction at pi radians per second, one
        /// fixed step at a time, until within 1 degree; a 90 degree turn takes about half a second.
        /// Finally it waits for the path to empty, stops the character and releases the counter.
        /// </summary>
        IEnumerator WaitToReach(ICharacter character, Vector3 goalPosition, Vector3 forwardOrientation)
        {
            Transform characterTransform = character.GetTransform();
            
            while (!GeometryUtils.AreCloseEnoughHorizontally(characterTransform.position, goalPosition))
            {
                yield return _WAIT_INTERVAL;
            }

            while (Mathf.Abs(GeometryUtils.GetAngle180(Vector3.SignedAngle
                       (characterTransform.forward,
                           forwardOrientation, Vector3.up))) > 1.0f)
            {
                Vector3 newRot = Vector3.RotateTowards(characterTransform.forward, forwardOrientation, 
                    Mathf.PI * Time.fixedDeltaTime, 0);
                characterTransform.rotation = Quaternion.LookRotation(newRot);
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            while (character.HasPath())
            {
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            character.Stop();
            commandToFinish--;
        }

        /// <summary>
        /// Combines the active scene name and the battle manager's object name; for example, a
        /// scene Docks with a manager Battle1 gives Docks/Battle1.
        /// </summary>
        public override string key
        {
            get
            {
                return SceneManager.GetActiveScene().name + '/' + battleSystem.BattleManager.name;
            }
        }
        
        [Serializable]
        public class Data
        {
            public bool hasStarted;
            public bool hasFinished;
        }

        public override string RecordData()
        {
            var data = new Data { hasStarted = hasBattleStarted, hasFinished = hasBattleFinished };
            return PixelCrushers.SaveSystem.Serialize(data);
        }

        public override void ApplyData(string s)
        {
            // Deserialized data that comes back null leaves the fields at their current values.
            Data data = PixelCrushers.SaveSystem.Deserialize<Data>(s);
            if (data == null)
            {
                return;
            }
            hasBattleStarted = data.hasStarted;
            hasBattleFinished = data.hasFinished;

            // Enemy players are deactivated only when the battle is already finished and the
            // condition holds.
            if (hasBattleFinished && Lua.IsTrue(disableEnemyAfterBattleCondition))
            {
                battleSystem.BattleManager.Players.FindAll(p => !(p is TBPlayerHuman))
                    .ForEach(p => p.gameObject.SetActive(false));
            }
            
            // A battle that has neither started nor finished keeps its pre-battle loop running.
            if (!hasBattleStarted && !hasBattleFinished)
            {
                return;
            }

            StopLoopBeforeBattle();
            
        }

        /// <summary>
        /// Moves each returned unit to the free ground node nearest its starting tile. Units on
        /// sunken tiles, units without a pooled character and units without a starting position
        /// stay where they are.
        /// </summary>
        private void SetPositionsToResurrectedUnits(List<Unit> unitsToReturnToRT)
        {
            unitsToReturnToRT.ForEach(u =>
            {
                if (battleSystem.BattleManager.GetBattleBoard().GetNodeAtPosition(u.WorldPos()).tileLevel == TileLevel.Sunken)
                {
                    return;
                }
                
                var character = CharactersPool.GetCharacter(u.CharacterId);
                if (character == null)
                {
                    return;
                }

                var startPosition = battleSystem.BattleManager.Players
                    .SelectMany(p => p.startingPositions)
                    .FirstOrDefault(sp => sp.character == u.CharacterId);
                if (startPosition == null)
                {
                    return;
                }

                var gridNode = battleSystem.BattleManager.GetBattleBoard().grid.GetNode(startPosition.i, startPosition.j);
                // Uses the nearest free ground node to the start tile rather than the start tile
                // itself.
                var position = battleSystem.BattleManager.GetBattleBoard().grid.GetClosestGroundFreeNodeOnGrid(gridNode.WorldPosition);
                character.SetPosition(position.WorldPosition);
                character.Unit.SetStartOrientation((int)startPosition.orientation);
            });
        }
    }
}
