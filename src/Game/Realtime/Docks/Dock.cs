/*
 * Runs a docking point that moves the party between boat and shore. Awake places a water highlight
 * at the centre of the docking bounds, and OnEnable places a ground highlight on the nav mesh near
 * the ground position. OnEnable also starts a coroutine that polls boat and character distance,
 * shows the water highlight and raises edge-triggered prompts through OnAreaInteraction.
 * ExecuteInteraction docks if the boat can dock and undocks otherwise; either way it raises an
 * event, aims the dock camera, fires a UnityEvent and optionally saves. Undocking sets
 * shouldIgnoreNextWater, which suppresses the water highlight until the boat has left this dock's
 * area.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Library.Localization;
using VeldeFen.Library.Utils;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace VeldeFen.Highwater.Game.Realtime.Docks
{
    [RequireComponent(typeof(CharacterTransitionExchanger))]
    public class Dock : TransitionArea, IDock
    {
        /// <summary>
        /// Raised from Awake with each dock instance, so listeners receive every dock as it awakes.
        /// </summary>
        public static event Action<Dock> Register;

        public event Action<IDock> DockAndUnload;
        public event Action<IDock> LoadAndUndock;
        public Transform CameraTarget { get; set; }

        /// <summary>
        /// Distances passed to Boat.NearDockingArea. Within 500 the water highlight shows, and
        /// within 50 the one-time dock message is also raised; a boat 200 away, for example, sees
        /// only the highlight.
        /// </summary>
        private const float SHOW_BOAT_HIGHLIGHT_DISTANCE = 500;
        private const float SHOW_BOAT_HIGHLIGHT_DISTANCE_MESSAGE = 50;
        private static readonly WaitForEndOfFrame _WAIT_INTERVAL = new WaitForEndOfFrame();
        private static readonly WaitForSeconds _LONG_WAIT_INTERVAL = new WaitForSeconds(0.1f);

        [SerializeField] private Vector3 groundPosition;
        [SerializeField] private Bounds dockingBounds;
        [SerializeField] private Bounds dockingBoundsGround;
        [SerializeField] private GameObject boatDockPositionHighlight;
        [SerializeField] private GameObject groundDockPositionHighlight;
        [SerializeField] private CinemachineVirtualCamera dockCamera;
        [SerializeField] private bool shouldPauseRadio;

        [Space]
        [SerializeField] private bool shouldSave = true;
        [Space] [SerializeField] private LoadSceneArea fastTravel;
        [SerializeField] private CinematicPlayer cinematicOnUnDock;

        [Space]
        [SerializeField]
        [QuestPopup]
        public string questToUnlock = string.Empty;

        [SerializeField] private bool shouldCheckPeriodically = true;

        public UnityEvent OnExitBoat;
        public UnityEvent OnEnterBoat;
        private CharacterTransitionExchanger _characterTransitionExchanger;
        /// <summary>
        /// Tracks whether the one-time dock message has been raised; it is persisted under the
        /// IS_MESSAGE_SHOWN PlayerPrefs key.
        /// </summary>
        private bool isMessageShown;
        public static string IS_MESSAGE_SHOWN = "isMessageShown";


        private void Awake()
        {
            // RequireComponent puts the exchanger on the object, and the Filter methods use it
            // without a null check.
            TryGetComponent(out _characterTransitionExchanger);
            Register?.Invoke(this);

            boatDockPositionHighlight.transform.position = transform.TransformPoint(dockingBounds.center);

            // Outside the scene named here the message counts as already shown. Only in that scene
            // is the stored PlayerPrefs flag read, so the message appears at most once across
            // sessions.
            isMessageShown = SceneManager.GetActiveScene().name != "Chapter_01_SunriseOverTheWasteland";
            if (!isMessageShown)
            {
                isMessageShown = PlayerPrefs.GetInt(IS_MESSAGE_SHOWN, 0) > 0;
            }
        }

        /// <summary>
        /// Editor defaults applied when the component is reset; it also points the camera at the
        /// ground highlight.
        /// </summary>
        private void Reset()
        {
            groundPosition = Vector3.one;
            dockingBounds = new Bounds(Vector3.zero, Vector3.one);
            dockCamera.LookAt = groundDockPositionHighlight.transform;
        }


        protected override void OnLeaderChanged(PlayableCharacterController obj)
        {
            base.OnLeaderChanged(obj);
            // LookAtActiveTarget aims the dock camera at this target after docking, so it tracks
            // the current leader.
            CameraTarget = obj.transform;
        }

        private void OnEnable()
        {
            // Polling starts here, so it restarts each time the dock is re-enabled.
            StartCoroutine(PeriodicCharacterCheck());
            var potentialPosition = transform.TransformPoint(groundPosition);
            // Snaps the ground highlight onto the nav mesh when a point lies within 1 unit of the
            // transformed ground position; otherwise the raw point is used.
            if (NavMesh.SamplePosition(potentialPosition, out NavMeshHit hit, 1f, NavMesh.AllAreas))
            {
                potentialPosition = hit.position;
            }

            groundDockPositionHighlight.transform.position = potentialPosition;
            dockCamera.LookAt = groundDockPositionHighlight.transform;
        }

        private void OnDisable()
        {
            // Hides the water highlight and clears any prompt, because the polling loop ends once
            // the component is disabled.
            boatDockPositionHighlight.SetActive(false);
            OnAreaInteraction(this, null, null);
        }

        public Vector3 GetBoatDockingPosition()
        {
            return boatDockPositionHighlight.transform.position;
        }

        private IEnumerator PeriodicCharacterCheck()
        {
            // The first check runs one frame after enabling, and clearing shouldCheckPeriodically
            // ends the loop.
            yield return null;
            while (enabled && shouldCheckPeriodically)
            {
                // IsReadyForDocking raises its own prompts on changes, and its result is passed
                // through OnNearBy on every pass.
                OnNearBy(this, IsReadyForDocking());
                var shouldShowWater = Boat.NearDockingArea(transform, SHOW_BOAT_HIGHLIGHT_DISTANCE);
                // The dock message fires at most once. It requires the boat within 50, no
                // suppression from a recent undock, and no earlier showing; the flag is then
                // stored in PlayerPrefs.
                if (shouldShowWater && !isMessageShown && !shouldIgnoreNextWater &&
                    Boat.NearDockingArea(transform, SHOW_BOAT_HIGHLIGHT_DISTANCE_MESSAGE))
                {
                    currentDockingStatus = DockingStatus.BoatNearDock;
                    OnAreaInteraction(this, LocalizationManager.Instance.GetString("dock_label"), currentDockingStatus);
                    isMessageShown = true;
                    PlayerPrefs.SetInt(IS_MESSAGE_SHOWN, 1);
                }

                // After undocking, suppression lasts until the boat leaves this dock's area, so
                // the highlight does not reappear under the departing boat.
                if (shouldIgnoreNextWater && !Boat.IsInDockArea(this))
                {
                    shouldIgnoreNextWater = false;
                }

                boatDockPositionHighlight.SetActive(shouldShowWater && !shouldIgnoreNextWater &&
                                                    LevelManager.CurrentGameState == GameState.Realtime);


                // The prompt is cleared only on the pass where the highlight range is left.
                // lastShouldShowWater holds the previous pass's visibility, ignoring game state.
                if (lastShouldShowWater && !shouldShowWater)
                {
                    currentDockingStatus = null;
                    OnAreaInteraction(this, null, null);
                }

                lastShouldShowWater = shouldShowWater && !shouldIgnoreNextWater;

                // Polls every frame while the character is within 30 units horizontally (for
                // example 20 away) and every 0.1 s otherwise (for example 40 away).
                yield return GeometryUtils.AreCloseEnoughHorizontally(Character.Position, transform.position, 30)
                    ? _WAIT_INTERVAL
                    : _LONG_WAIT_INTERVAL;
            }
        }

        /// <summary>
        /// Returns whether the boat or the character is in this dock's area, using lastCheckResult
        /// so prompts are raised only on changes. When the boat can dock, only the boat's position
        /// counts, and a boat outside the area gives false. When it cannot, the character is
        /// checked against dockingBoundsGround.
        /// </summary>
        protected override bool IsReadyForDocking()
        {
            var hasBoatDock = Boat.CanDock();
            var isInDockArea = hasBoatDock && Boat.IsInDockArea(this);
            if (isInDockArea && lastCheckResult == false)
            {
                currentDockingStatus = DockingStatus.BoatInDockArea;
                OnAreaInteraction(this, LocalizationManager.Instance.GetString("disembark_label"),
                    currentDockingStatus);
            }
            else if (!hasBoatDock)
            {
                isInDockArea = !hasBoatDock && Character.InDockArea(dockingBoundsGround, transform);
                if (isInDockArea && lastCheckResult == false)
                {
                    currentDockingStatus = DockingStatus.CharacterInDockArea;
                    OnAreaInteraction(this, LocalizationManager.Instance.GetString("enter_boat_label"),
                        currentDockingStatus);
                }
            }

            // Falling edge: the prompt is cleared once when neither condition holds any more.
            if (!isInDockArea && lastCheckResult == true)
            {
                currentDockingStatus = null;
                OnAreaInteraction(this, null, null);
            }

            lastCheckResult = isInDockArea;
            return isInDockArea;
        }

        public override void ExecuteInteraction()
        {
            DialogueManager.StopConversation();

            if (Boat.CanDock())
            {
                DockBoat();
            }
            else
            {
                UndockBoat();
            }

            currentDockingStatus = null;
            OnAreaInteraction(this, null, null);
            base.ExecuteInteraction();
            UnlockQuestIfNeeded();
        }

        private void UnlockQuestIfNeeded()
        {
            if (string.IsNullOrEmpty(questToUnlock))
            {
                return;
            }

            // Only quests not yet finished are set to Active, so a succeeded or failed quest is
            // not reopened.
            if (QuestLog.GetQuestState(questToUnlock) != QuestState.Success &&
                QuestLog.GetQuestState(questToUnlock) != QuestState.Failure)
            {
                QuestLog.SetQuestState(questToUnlock, QuestState.Active);
            }
        }

        private void DockBoat()
        {
            // Listeners are notified first; then the camera turns to the leader, and OnExitBoat
            // fires before the optional save.
            DockAndUnload?.Invoke(this);
            LookAtActiveTarget();
            OnExitBoat?.Invoke();
            if (shouldSave)
            {
                SaveSystemValues.SaveGame();
            }
        }

        public void LookAtActiveTarget()
        {
            dockCamera.LookAt = CameraTarget;
            dockCamera.Follow = CameraTarget;
        }

        private void UndockBoat()
        {
            // Three exclusive outcomes: fast travel when its quests are done, otherwise the undock
            // cinematic if it is active in the hierarchy, otherwise a normal undock.
            if (fastTravel != null && fastTravel.AreAllQuestsDoneSimpleCheck())
            {
                // In the scene named here, seat passengers are unparented from the boat before
                // fast travel.
                if (SceneManager.GetActiveScene().name == "Chapter_02_BrutalistPlayground")
                {
                    (Boat as BoatController).UnParentAllSeatPassengers();
                }

                fastTravel.ExecuteInteraction();
                return;
            }

            if (cinematicOnUnDock != null && cinematicOnUnDock.gameObject.activeInHierarchy)
            {
                cinematicOnUnDock.Play();
                return;
            }

            LoadAndUndock?.Invoke(this);
            dockCamera.LookAt = groundDockPositionHighlight.transform;
            dockCamera.Follow = groundDockPositionHighlight.transform;
            // Suppresses the water highlight and dock message until the boat leaves the dock area
            // (see PeriodicCharacterCheck).
            shouldIgnoreNextWater = true;
            OnEnterBoat?.Invoke();
            if (shouldSave)
            {
                SaveSystemValues.SaveGame();
            }
        }

        public Vector3 GroundPosition()
        {
            return transform.TransformPoint(groundPosition);
        }

        public void FilterEnterCharacters(List<BaseCharacter> party)
        {
            _characterTransitionExchanger.FilterEnterParty(party);
        }

        public void FilterExitCharacters(List<BaseCharacter> party)
        {
            _characterTransitionExchanger.FilterExitParty(party);
        }

        /// <summary>
        /// Moves the boat to the water highlight that Awake placed at the docking bounds centre,
        /// then toggles the virtual camera off and on so it is activated afresh after the jump.
        /// </summary>
        public void Teleporting()
        {
            ((BoatController)Boat).transform.position = GetBoatDockingPosition();
            dockCamera.enabled = false;
            dockCamera.enabled = true;
        }


        public void SetShouldSave(bool shouldSave)
        {
            this.shouldSave = shouldSave;
        }

        public bool ShouldPauseRadio => shouldPauseRadio;
    }
}
