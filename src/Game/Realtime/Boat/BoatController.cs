/*
 * Runs a player boat on top of its BoatEngine: it tracks who sits in which seat, moves the party
 * between boat and dock, and switches cameras, radio and driver steering between the afloat and
 * docked states. LoadAndUndock and DockAndUnload are the two state changes. Both route characters
 * through SetDriver, SetDriverSeat and PrepareDriver, and keep the passenger id list aligned index
 * for index with seats, with seat 0 reserved for the driver. Steering input reaches the engine
 * through Move, except while parking mode is on, when only ParkingMove drives it. Saving, loading
 * and unsticking move the boat through teleport coroutines that detach the cameras, place the body
 * twice and reattach them, with ShowTransitions raised around the jump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Game.Realtime.DriveArea;
using VeldeFen.Highwater.Game.Realtime.Docks;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Sound.Radio;
using VeldeFen.Library.Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.Boat
{
    [RequireComponent(typeof(BoatEngine))]
    public class BoatController : Interactable, IDockable
    {
        #region Boat settings
        [Header("Boat")]
        [SerializeField] Transform steeringPole;
        /// <summary>
        /// Seat transforms in passenger-list order; index 0 is the driver seat, filled only by
        /// SetDriverSeat, while AddCharacterToSeat searches from index 1.
        /// </summary>
        [SerializeField] public List<Transform> seats;
        [SerializeField] public Transform suppliesBagPos;
        [SerializeField] public Transform gasCanPos;
        [SerializeField] public Transform basketballSpot;
        
        /// <summary>
        /// Given to the boat camera on leaving a dock; docking sets it to 0, so it no longer
        /// outranks other virtual cameras.
        /// </summary>
        private const int BOAT_CAMERA_PRIORITY = 200;
        
        #endregion Boat settings

        #region Privates

        CinemachineFreeLook myCamera;
        CinemachineFreeLook myReverseCamera;

        [SerializeField] Transform cameraFocus; // sets as target to Cameras
        BoatSoundController boatSound;
        /// <summary>
        /// Set by DockAndUnload and cleared by LoadAndUndock; GetInteractionPosition reads it, so
        /// that call needs the boat to be docked.
        /// </summary>
        IDock currentDock;
        
        /// <summary>
        /// Filled by SetDriver from the first party member with a Driver component; the loops only
        /// set it while it is null, so later dock cycles reuse it, and only LoadBoatState replaces
        /// it.
        /// </summary>
        ICharacter driverCharacter;
        BoatEngine boatEngine;
        Driver driver;
        BaseCharacter leadCharacter;
        /// <summary>
        /// While true, Move ignores player input, so the parking coroutine's ParkingMove calls are
        /// the only ones driving the engine.
        /// </summary>
        bool isParking;

        // List of character ids for all seats
        List<string> boatPassangers;
        /// <summary>
        /// Supplies LastKnowSafePosition and LastKnowSafeDirection to TeleportBoat and to
        /// GetBoatState when stuck, so SetBounds must have run before either.
        /// </summary>
        LevelBounds levelBounds;
        #endregion Privates

        /// <summary>
        /// Raised with true before a teleport and with false when it ends or is skipped, so
        /// listeners can cover the camera jump.
        /// </summary>
        public static event Action<bool> ShowTransitions;
        
        public bool driverInBoat { get; private set; }
        /// <summary>
        /// True while the lead character is aboard; together with driverInBoat it decides CanDock
        /// and CanUndock.
        /// </summary>
        public bool IsLeacdCharacterInBoat { get; private set; }

        /// <summary>
        /// Builds the list on first use with one empty string per seat, and an empty string marks a
        /// free seat; four seats give four "" entries, and nothing here changes the length
        /// afterwards.
        /// </summary>
        public List<string> GetBoatPassangers()
        {
            if (boatPassangers == null)
            {
                boatPassangers = new List<string>();
                for (int i = 0; i < seats.Count; i++)
                {
                    boatPassangers.Add("");
                }
            }

            return boatPassangers;
        }
        
        protected override void Awake()
        {
            base.Awake();
            boatEngine = GetComponent<BoatEngine>();
            TryGetComponent(out boatSound);
            // Paired with the unsubscribe in OnDestroyInternal, so a destroyed boat stops
            // receiving leader changes.
            LevelManager.OnLeaderChanged += OnLeaderChanged;

            // Sets the global physics step to one display refresh, e.g. 60 Hz gives about 0.0167
            // s; this affects every Rigidbody in the scene.
            Time.fixedDeltaTime = 1f / Screen.currentResolution.refreshRate;
        }

        private void OnLeaderChanged(PlayableCharacterController obj)
        {
            leadCharacter = obj;
        }

        protected override void OnDestroyInternal()
        {
            LevelManager.OnLeaderChanged -= OnLeaderChanged;
        }

        /// <summary>
        /// Must run before docking, undocking or any teleport, since those read myCamera and
        /// myReverseCamera.
        /// </summary>
        public void Initialize(CinemachineFreeLook boatCamera, CinemachineFreeLook boatReverseCamera, BaseCharacter leadCharacter)
        {
            UpdateCameras(boatCamera, boatReverseCamera);
            this.leadCharacter = leadCharacter;
        }

        /// <summary>
        /// Docking needs both the driver and the lead character aboard; CanUndock is its exact
        /// negation.
        /// </summary>
        public bool CanDock() => driverInBoat && IsLeacdCharacterInBoat;

        public bool CanUndock() => !driverInBoat || !IsLeacdCharacterInBoat;
        
        public bool IsTeleporting { get; private set; } = false;

        // Offsets for characters unloaded at a dock
        List<Vector3> unloadPositionOffset = new List<Vector3>(){ new Vector3(1, 0, 1), new Vector3(2, 0, 1), new Vector3(1, 0, 2), new Vector3(2, 0, 2) };
        /// <summary>
        /// Unloads the party at the dock's ground position. The dock first filters who may leave.
        /// The first member with a Driver becomes the driver and leaves last through SetDriverSeat.
        /// Every other member gets a distinct random offset from the four in unloadPositionOffset,
        /// so a fifth passenger lands on the bare ground position. The lead flag starts true and
        /// drops only if the lead really exits, and each exiting member's seat slot is cleared.
        /// </summary>
        public void DockAndUnload(IDock dock, List<BaseCharacter> party)
        {
            dock.FilterExitCharacters(party);

            IsLeacdCharacterInBoat = true;
            // A copy, so picked offsets can be removed without touching the shared list.
            List<Vector3> occupiedPositions = new List<Vector3>();
            foreach (var offset in unloadPositionOffset)
            {
                occupiedPositions.Add(offset);
            }

            foreach (var character in party)
            {
                if (driverCharacter == null && character.GetComponent<Driver>() != null)
                {
                    SetDriver(character);
                    continue;
                }

                // Skip the driver
                if (driverCharacter as BaseCharacter == character) continue;

                Vector3 offset;
                // offset between characters
                if (occupiedPositions.Count > 0)
                {
                    // The int overload excludes the upper bound, so with 3 offsets left it picks
                    // 0, 1 or 2.
                    int index = UnityEngine.Random.Range(0, occupiedPositions.Count);
                    offset = occupiedPositions[index];
                    occupiedPositions.RemoveAt(index);
                }
                else
                {
                    offset = Vector3.zero;
                }

                // A refused exit leaves the character aboard, with its seat slot and the lead flag
                // unchanged.
                if(character.TryExitBoat(dock.GroundPosition() + offset))
                {
                    if (character.GetCharacterId() == leadCharacter.GetCharacterId())
                    {
                        IsLeacdCharacterInBoat = false;
                    }

                    var passengers = GetBoatPassangers();
                    // IndexOf gives -1 for an id with no seat, which the range check skips.
                    int i = passengers.IndexOf(character.GetCharacterId());
                    if (i >= 0 && i < passengers.Count)
                    {
                        passengers[i] = "";
                    }
                }
            }

            boatSound.TurnOffEngine();
            currentDock = dock;
            // The driver leaves after the passengers, at the ground position with no offset.
            SetDriverSeat(false, dock.GroundPosition());
            PrepareDriver(false);
            myCamera.Priority = 0;
            
            // On land the brain updates in LateUpdate; LoadAndUndock switches it back to
            // FixedUpdate so the camera follows the physics-moved boat.
            CinemachineCore.Instance.GetActiveBrain(0).m_UpdateMethod = CinemachineBrain.UpdateMethod.LateUpdate;
            CinemachineCore.Instance.GetActiveBrain(0).m_BlendUpdateMethod = CinemachineBrain.BrainUpdateMethod.LateUpdate;

            boatEngine.Stop();
            
            // Docks flagged to pause the radio stop it; the others put it in its on-land mode.
            if (dock.ShouldPauseRadio)
            {
                RadioPlayer.Instance.PlayPauseRadio(false);
            }
            else
            {
               RadioPlayer.Instance.SetRadioOnLand(true);
            }
        }

        /// <summary>
        /// Boards the party. The lead flag is rebuilt from scratch, the first Driver found takes
        /// seat 0, and everyone else goes through AddCharacterToSeat. A null dock only skips the
        /// enter filter. After the loop the driver is seated and given steering again, which covers
        /// a driver already known from an earlier dock, whom the loop skips.
        /// </summary>
        public void LoadAndUndock(IDock dock, List<BaseCharacter> party)
        {
            IsLeacdCharacterInBoat = false;

            if (dock != null)
            {
                dock.FilterEnterCharacters(party);
            }

            foreach (var character in party)
            {
                if (character.GetCharacterId() == leadCharacter.GetCharacterId())
                {
                    IsLeacdCharacterInBoat = true;
                }

                if (driverCharacter == null && character.GetComponent<Driver>() != null)
                {
                    SetDriver(character);
                    SetDriverSeat(true, Vector3.zero);
                    PrepareDriver(true);
                    continue;
                }

                // Skip the driver
                if (driverCharacter as BaseCharacter == character) continue;

                AddCharacterToSeat(character);

                // This character skips the boat enter
                if (character.GetCharacterId() == "Enemy/Suicidal Guard")
                {
                    // Set only after AddCharacterToSeat has already been called for this character
                    // in this pass.
                    character.SkipEnterBoat = true;
                }
            }


            currentDock = null;
            SetDriverSeat(true, Vector3.zero);
            PrepareDriver(true);
            // Lifts the boat camera above the others while sailing; docking sets it back to 0.
            myCamera.Priority = BOAT_CAMERA_PRIORITY;
            
            CinemachineCore.Instance.GetActiveBrain(0).m_UpdateMethod = CinemachineBrain.UpdateMethod.FixedUpdate;
            CinemachineCore.Instance.GetActiveBrain(0).m_BlendUpdateMethod = CinemachineBrain.BrainUpdateMethod.FixedUpdate;
            
            RadioPlayer.Instance.PlayPauseRadio(true);
        }

        /// <summary>
        /// driverCharacter changes only when a Driver component exists, but the driver field is
        /// overwritten either way, so it becomes null for a character without one.
        /// </summary>
        void SetDriver(BaseCharacter character)
        {
            driver = character.GetComponent<Driver>();
            if (driver != null)
            {
                driverCharacter = character;
            }
        }

        /// <summary>
        /// Seats or unseats the driver at seats[0] and slot 0. On entering, driverInBoat becomes
        /// the opposite of SkipEnterBoat. On leaving, it takes the value of SkipExitBoat, so a
        /// driver that skips the exit still counts as aboard. Slot 0 and the lead flag change only
        /// when the enter or exit call succeeds, and with no driver nothing happens.
        /// </summary>
        void SetDriverSeat(bool enter, Vector3 groundPosition)
        {
            if (driverCharacter != null)
            {
                if (enter)
                {
                    driverInBoat = !((BaseCharacter)driverCharacter).SkipEnterBoat;
                    if (driverCharacter.TryEnterBoat(seats[0]))
                    {
                        GetBoatPassangers()[0] = driverCharacter.GetCharacterId();
                    }
                }
                else
                {
                    driverInBoat = ((BaseCharacter)driverCharacter).SkipExitBoat;
                    if (driverCharacter.TryExitBoat(groundPosition))
                    {
                        GetBoatPassangers()[0] ="";
                        if (driverCharacter.GetCharacterId() == leadCharacter.GetCharacterId())
                        {
                            IsLeacdCharacterInBoat = false;
                        }
                    }
                }
            }
        }

        public void OnDialogStarted()
        {
            RadioPlayer.Instance.PlayPauseRadio(false);
        }
        
        /// <summary>
        /// After a dialog the radio comes back only while the driver is aboard.
        /// </summary>
        public void OnDialogFinished()
        {
            if (driverInBoat)
            {
                RadioPlayer.Instance.StartRadio();
            }
        }
        
        /// <summary>
        /// A character already listed is put back in its recorded seat; if that enter fails, its
        /// old slot is freed and it is handled like a new one. A new character tries only the first
        /// free slot from index 1 and stops there whether or not it succeeds. For example, slots
        /// ["D","A","",""] send it to seat 2, and a refusal there or a full boat leaves it
        /// unseated.
        /// </summary>
        public void AddCharacterToSeat(BaseCharacter companionCharacter)
        {
            // Check if companion is already on boat
            string id = GetBoatPassangers().Find(p => p == companionCharacter.GetCharacterId());
            // Find returns null when no slot holds this id.
            if (id != null)
            {
                if(companionCharacter.TryEnterBoat(seats[GetBoatPassangers().IndexOf(id)]))
                {
                    return;
                }

                // Free the companion's previous seat
                GetBoatPassangers()[GetBoatPassangers().IndexOf(id)] = "";
            }

            // Find available seat
            for (int i = 1; i < seats.Count; i++)
            {
                if (GetBoatPassangers()[i] == "")
                {
                    if (companionCharacter.TryEnterBoat(seats[i]))
                    {
                        // ?? stores the free marker instead of a null id.
                        GetBoatPassangers()[i] = companionCharacter.GetCharacterId() ?? "";
                        return;
                    }

                    break;
                }
            }
        }
        
        // Unparent child characters from seats transforms
        public void UnParentAllSeatPassengers()
        {
            // Moves every child of every seat to the scene root, then clears all slots including
            // driver slot 0; driverInBoat and the lead flag are left as they are.
            foreach (var seat in seats)
            {
                foreach (Transform child in seat)
                {
                    if (child != seat)
                    {
                        child.SetParent(null);
                    }
                }
            }

            for (int i = 0; i < GetBoatPassangers().Count; i++)
            {
                GetBoatPassangers()[i] = "";
            }
        }

        /// <summary>
        /// False whenever the driver is not aboard, whatever the distance.
        /// </summary>
        public bool NearDockingArea(Transform dock, float tolerance)
        {
            return driverInBoat && GeometryUtils.AreCloseEnoughHorizontally(transform.position, dock.position, tolerance);
        }

        #region public methods
        public Vector3 Position => transform.position;

        /// <summary>
        /// dockingBounds is in the dock's local space, because the boat position is converted with
        /// InverseTransformPoint before the test.
        /// </summary>
        public bool InDockArea(Bounds dockingBounds, Transform dock)
        {
            return dockingBounds.Contains(dock.InverseTransformPoint(transform.position));
        }
        
        public bool IsInDockArea(Dock dock)
        {
            // Uses a fixed horizontal tolerance of 10 units around the dock's boat docking
            // position.
            return GeometryUtils.AreCloseEnoughHorizontally(transform.position, dock.GetBoatDockingPosition(), 10);
        }

        /// <summary>
        /// Only valid while docked; currentDock is null after LoadAndUndock.
        /// </summary>
        public override Vector3 GetInteractionPosition()
        {
            return currentDock.GroundPosition();
        }

        /// <summary>
        /// Reads the driver field, so a driver must be set first; true hands over the steering pole
        /// with full IK weight, and false clears both.
        /// </summary>
        public void PrepareDriver(bool drive)
        {
            driver.steeringPole = drive ? steeringPole : null;
            driver.weight = drive ? 1 : 0;
            driver.isIkActive = drive;
        }
        
        public void PrepareStartState_Debug(bool putInBoat, List<BaseCharacter> party)
        {
            // Uses whichever Dock FindObjectOfType returns first in the scene.
            Dock d = FindObjectOfType<Dock>();
            if (putInBoat)
            {
                LoadAndUndock(d, party);
            }
            else
            {
                DockAndUnload(d, party);
            }
        }
        #endregion public methods

        #region Interactable members
        /// <summary>
        /// Only a player standing on the ground can interact with the boat.
        /// </summary>
        public override bool CanInteractWith(bool playerOnGround)
        {
            return playerOnGround;
        }

        public override void ExecuteInteraction()
        {
        }
        #endregion Interactable members

        #region boat members

        /// <summary>
        /// Does nothing while parking; otherwise passes input to the engine and animates the driver
        /// with the current travel direction.
        /// </summary>
        public void Move(Vector2 moveVector, bool isTouch)
        {
            if (isParking) return;
            
            boatEngine.MoveDirection(moveVector, isTouch);
            driver.SetMovement(moveVector, boatEngine.IsMovingForward());
        }

        /// <summary>
        /// Starting to park launches the boat through BoatEngine.FullSpeed, while ending only turns
        /// off the engine sound. Movement is muted only while parking with isSilent set.
        /// </summary>
        public void Parking(bool isParking, bool isSilent)
        {
            this.isParking = isParking;
            if (isParking)
            {
                boatEngine.FullSpeed();
            }
            else
            {
                boatSound.TurnOffEngine();
            }
            boatSound.SilentMovement(isParking && isSilent);
        }

        /// <summary>
        /// Skips the isParking check and always uses touch mode, so stick length sets the throttle:
        /// (0, 0.5) gives half forward throttle.
        /// </summary>
        public void ParkingMove(Vector2 moveVector)
        {
            boatEngine.MoveDirection(moveVector, true);
            driver.SetMovement(moveVector, boatEngine.IsMovingForward());
        }

        /// <summary>
        /// Does nothing when no engine has been cached.
        /// </summary>
        public void Stop()
        {
            if (boatEngine != null)
            {
                boatEngine.Stop();
            }
        }

        /// <summary>
        /// Both cameras follow and look at cameraFocus until a teleport retargets them to the boat
        /// transform.
        /// </summary>
        private void UpdateCameras(CinemachineFreeLook boatCamera, CinemachineFreeLook boatReverseCamera)
        {
            myCamera = boatCamera;
            myReverseCamera = boatReverseCamera;

            myCamera.Follow = cameraFocus;
            myCamera.LookAt = cameraFocus;

            myReverseCamera.Follow = cameraFocus;
            myReverseCamera.LookAt = cameraFocus;
        }
        
        [UsedImplicitly]
        public void Unstuck()
        {
            // Teleports only when the engine reports the boat stuck; the engine's Unstuck call
            // also clears that state.
            if (boatEngine.Unstuck())
            {
                StartCoroutine(TeleportBoat());
            }
        }
        
        public void LoadBoatState(PartyStateSaver.BoatData boatData)
        {
            // Coroutines cannot start on an inactive object, so the transition is hidden and
            // nothing is restored.
            if (!gameObject.activeInHierarchy)
            {
                ShowTransitions?.Invoke(false);
                return;
            }

            StartCoroutine(TeleportBoatOnLoad(boatData.boatPos, boatData.boatRotation));
            driverInBoat = boatData.driverInBoat;
            if (boatData.driverInBoat)
            {
                // driverID is read only when the saved driver was aboard; the cast expects the
                // pooled character to be a BaseCharacter.
                SetDriver((BaseCharacter)CharactersPool.GetCharacter(boatData.driverID, false));
            }

            IsLeacdCharacterInBoat = boatData.leadCharacterInBoat;
        }

        /// <summary>
        /// index is matched against seat transform names, not list positions; the slot written is
        /// the matched seat's position in seats.
        /// </summary>
        public void SetCharacterInBoatSeatAfterLoad(BaseCharacter character, string index)
        {
            var seat = seats.Find(s => s.name == index);

            if (character.TryEnterBoat(seat))
            {
                GetBoatPassangers()[seats.IndexOf(seat)] = character.GetCharacterId();
            }
        }

        public PartyStateSaver.BoatData GetBoatState()
        {
            var boatData = new PartyStateSaver.BoatData();

            // A stuck boat is moved to the level's last known safe pose before saving, so a reload
            // does not restore it stuck.
            if (IsStuck())
            {
                var pos = levelBounds.LastKnowSafePosition;
                var dir = levelBounds.LastKnowSafeDirection;
                boatEngine.Teleport(pos, dir);
            }

            // Save boat position
            boatData.boatPos = transform.position;
            // Save boat rotation
            boatData.boatRotation = transform.localEulerAngles;
            // driverID is written only for a driver aboard; otherwise the record keeps its
            // default.
            if (driverInBoat)
            {
                boatData.driverInBoat = driverInBoat;
                boatData.driverID = driverCharacter.GetCharacterId();
            }
            boatData.leadCharacterInBoat = IsLeacdCharacterInBoat;

            return boatData;
        }

        public bool IsStuck()
        {
            // Reports false when no engine is cached.
            return boatEngine != null ? boatEngine.IsStuck() : false;
        }

        public void SetBounds(LevelBounds levelBounds)
        {
            this.levelBounds = levelBounds;
        }

        /// <summary>
        /// Invalidating the previous state makes the cameras cut to the new spot instead of
        /// blending from the old one, and toggling the objects off and on restarts them. From here
        /// on they target the boat transform, not cameraFocus.
        /// </summary>
        private void TeleportFinished()
        {
            myCamera.PreviousStateIsValid = false;
            myReverseCamera.PreviousStateIsValid = false;
            myCamera.Follow = transform;
            myCamera.LookAt = transform;
            myReverseCamera.Follow = transform;
            myReverseCamera.LookAt = transform;

            myCamera.gameObject.SetActive(false);
            myReverseCamera.gameObject.SetActive(false);
            myCamera.gameObject.SetActive(true);
            myReverseCamera.gameObject.SetActive(true);
        }

        /// <summary>
        /// Detaches both cameras so they hold still during the jump; priority 20 against 0 puts the
        /// main camera ahead of the reverse one.
        /// </summary>
        private void TeleportingBoat()
        {
            myCamera.Priority = 20;
            myReverseCamera.Priority = 0;
            myCamera.Follow = null;
            myCamera.LookAt = null;
            myReverseCamera.Follow = null;
            myReverseCamera.LookAt = null;
        }

        /// <summary>
        /// About 0.8 s in all: fade in and wait 0.3 s, stop and place the boat at the last known
        /// safe pose, place it again after 0.1 s, reattach the cameras, nudge it after another 0.1
        /// s, fade out, and clear IsTeleporting 0.3 s later.
        /// </summary>
        public IEnumerator TeleportBoat()
        {
            IsTeleporting = true;
            ShowTransitions?.Invoke(true);
            yield return new WaitForSeconds(0.3f);

            boatEngine.Stop();
            TeleportingBoat();

            var safeLocation = levelBounds.LastKnowSafePosition;
            var safeDirection = levelBounds.LastKnowSafeDirection;
            boatEngine.Teleport(safeLocation, safeDirection);

            yield return new WaitForSeconds(0.1f);
            // Repeated after the wait, so the placement is applied again after the physics steps
            // that ran in between.
            boatEngine.Teleport(safeLocation, safeDirection);

            TeleportFinished();
            yield return new WaitForSeconds(0.1f);
            // The nudge is along world +Z, not the boat's forward: (10, 0, 5) becomes (10, 0,
            // 5.2).
            transform.position += Vector3.forward*0.2f;
            ShowTransitions?.Invoke(false);

            yield return new WaitForSeconds(0.3f);
            IsTeleporting = false;
        }

        /// <summary>
        /// The same two-pass placement as TeleportBoat, without the opening fade or the end waits.
        /// The engine first faces world +Z, then the saved Euler angles override that, and both
        /// steps repeat after 0.1 s.
        /// </summary>
        public IEnumerator TeleportBoatOnLoad(Vector3 position, Vector3 eulers)
        {
            IsTeleporting = true;
            boatEngine.Stop();
            TeleportingBoat();
            boatEngine.Teleport(position, Vector3.forward);
            transform.localEulerAngles = eulers;

            yield return new WaitForSeconds(0.1f);

            boatEngine.Teleport(position, Vector3.forward);
            transform.localEulerAngles = eulers;

            TeleportFinished();

            // Only the closing transition event is raised here.
            ShowTransitions?.Invoke(false);
            IsTeleporting = false;
        }
        #endregion boat members
    }
}
