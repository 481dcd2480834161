using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.Game.Realtime.Docks;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.HUD;
using VeldeFen.Highwater.UI.QuestUI;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace VeldeFen.Highwater.Game
{
    [RequireComponent(typeof(LevelManager))]
    public class RealtimeManager : MonoBehaviour, IRealtimeInput
    {
        private const float GROUP_MOVEMENT_UPDATE_INTERVAL = 0.25f;
        private static readonly WaitForSeconds _GROUP_MOVEMENT_UPDATE_DELAY = new WaitForSeconds(GROUP_MOVEMENT_UPDATE_INTERVAL);

        [SerializeField] private QuestMap questmap;
        [SerializeField] private CinematicPlayer levelStartCinematic;
        [SerializeField] private bool putInBoat;
        [SerializeField] private TransitionScreen transitionScreen;
        [SerializeField] private RealtimeUIManager rtUiManager;
        [SerializeField] private BoxCollider[] forbiddenFollowZones;

        private IInteractable objectInFocus;
        private IInteractable nearByObject;

        private LevelManager levelManager;
        private LevelSaver levelSaver;
        private PartyStateSaver partyStateSaver;

        void Awake()
        {
            TryGetComponent(out levelManager);
            TryGetComponent(out levelSaver);
            TryGetComponent(out partyStateSaver);

            // Awake still runs on a disabled component, so the transition screen is hidden even
            // when this component starts disabled.
            if (!enabled) // Enter battle
            {
                //this is to account for when you load a save with a battle as a start scene
                transitionScreen.Hide();
            }
        }

        void Start()
        {
            if (questmap != null)
            {
                questmap.Initialize(levelManager);
            }

            // The battle flag separates a return from battle from a normal load or a new game; the
            // two paths restore party state differently.
            if (!TransitionManager.SHOULD_LOAD_BATTLE)
            {
                if (SaveSystemValues.IsLoading)
                {
                    StartCoroutine(DelayLoadScene());
                    SaveSystemValues.SetNotLoading();
                    // Returns early so the save, chapter record and cinematic of a new game are
                    // skipped on load.
                    return;
                }
                else
                {
                    // Make first save on level start (new game)
                    SaveSystemValues.SaveGame();
                    // Records the scene as reached in the chapters menu, only for a fresh start.
                    ChaptersMenu.SaveChapter(SceneManager.GetActiveScene().name);

                    if (levelStartCinematic != null)
                    {
                        levelStartCinematic.SetSkipAllowed();
                        levelStartCinematic.Play();
                    }
                    else if (levelManager.startInDriving)
                    {
                        StartBoatDriving();
                    }
                }
            }
            else
            {
                //User finished Battle
                StartCoroutine(DelayLoadScenePartyStatePartial());
            }

            // Clears the loading flag on the new-game and return-from-battle paths too, so a later
            // Start does not treat the scene as loaded.
            SaveSystemValues.SetNotLoading();

            //this is to account for starting a scene through dialogue selects.
            //TransitionScreen has eons of trying to fix the problem, and this does it
            transitionScreen.Hide();
        }

        IEnumerator DelayLoadScene()
        {
            yield return new WaitForEndOfFrame(); //There are many frames from the start of the object until the boat is in the position and rotation we want
            yield return new WaitForEndOfFrame(); //so I added this to give it time to position correctly. 
            yield return new WaitForEndOfFrame(); //WaitForSeconds doesnt seem to work, you need to change framerates to validate it works
            yield return new WaitForEndOfFrame(); //cant do math in a wait for seconds. This will count for a delayed shutdown in a frame or two due to Unity overhead.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // Order matters: a finished level start restores the party; otherwise the opening
            // cinematic replays; otherwise the saved party state is tried, and driving starts only
            // if it cannot be loaded.
            if (levelSaver.HasFinishedLevelStart)
            {
                partyStateSaver.LoadPartyState();
            }
            else if (levelStartCinematic != null)
            {
                levelStartCinematic.SetSkipAllowed();
                levelStartCinematic.Play();
                transitionScreen.Hide();
            }
            else if (!partyStateSaver.LoadPartyState())
            {
                StartBoatDriving();
            }
        }

        IEnumerator DelayLoadScenePartyStatePartial()
        {
            yield return new WaitForEndOfFrame(); //There are many frames from the start of the object until the boat is in the position and rotation we want
            yield return new WaitForEndOfFrame(); //so I added this to give it time to position correctly. 
            yield return new WaitForEndOfFrame(); //WaitForSeconds doesnt seem to work, you need to change framerates to validate it works
            yield return new WaitForEndOfFrame(); //cant do math in a wait for seconds. This will count for a delayed shutdown in a frame or two due to Unity overhead.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // Marks the level start finished so a later load restores the party instead of
            // replaying the opening.
            levelSaver.HasFinishedLevelStart = true;

            // Decides between a full and a partial party load, based on whether only part of the
            // party fought.
            if (TransitionManager.IsPartialPartyInBattle(levelManager.Party))
            {
                partyStateSaver.LoadPartyState(TransitionManager.partyCharactersInBattle);
            }
            else
            {
                partyStateSaver.PartialLoadPartyState(TransitionManager.partyCharactersInBattle);
            }
        }

        public void StartBoatDriving()
        {
            PutPartyInBoat();
            levelManager.Boat.OnDialogFinished();
        }

        public void PutPartyInBoat()
        {
            levelManager.Boat.PrepareStartState_Debug(putInBoat, levelManager.GetAllBoatPassengers());
        }

        public void StartDocked(Dock dock)
        {
            levelManager.Boat.DockAndUnload(dock, levelManager.GetAllBoatPassengers());
            dock.LookAtActiveTarget();
        }

        void OnEnable()
        {
            // Restarted on each enable; the loop ends once the component is disabled.
            StartCoroutine(GroupMovement());
        }

        #region INPUT

        public void OnMove(Vector2 moveVector, bool isTouch)
        {
            // While the boat can dock, movement steers the boat; touch input otherwise moves the
            // lead character, while non-touch input is left to OnMoveGround.
            if (levelManager.Boat.CanDock())
            {
                levelManager.Boat.Move(moveVector, isTouch);
            }
            else if (isTouch)
            {
                levelManager.LeadCharacter.Move(moveVector);
            }
        }

        public void OnMoveGround(Vector2 moveVector)
        {
            if (!levelManager.Boat.CanDock())
            {
                levelManager.LeadCharacter.Move(moveVector);
            }
        }

        public void OnMoveCamera(Vector2 moveCamera, bool isTouch)
        {
            levelManager.BoatCamera.SetRotation(moveCamera, isTouch);
        }

        public void Interact()
        {
            // A transition area blocks interaction until its quests are done, even if the prompt
            // is visible.
            if (nearByObject is TransitionArea transitionArea)
            {
                if (!transitionArea.AreQuestsDone())
                {
                    return;
                }
            }

            if (!rtUiManager.IsInteractVisible())
            {
                return;
            }

            if (nearByObject?.CanInteractWith(!levelManager.Boat.CanDock()) == true)
            {
                // An object in focus is reached by the lead character walking to it; any other
                // nearby object runs its interaction directly.
                if (nearByObject == objectInFocus)
                {
                    levelManager.LeadCharacter.InteractWithObject(objectInFocus,true);
                }
                else
                {
                    nearByObject.ExecuteInteraction();
                }
            }
        }

        public void Unstuck()
        {
            levelManager.Boat.Unstuck();
        }

        public void OnNearBy(IInteractable obj, bool isNear)
        {
            // Leaving an object clears it only if it is the current one, so leaving an older
            // object does not drop a newer one.
            nearByObject = isNear ? obj : (nearByObject == obj ? null : nearByObject);
        }
        #endregion

        IEnumerator GroupMovement()
        {
            while (enabled)
            {
                // Followers are updated four times a second instead of every frame.
                yield return _GROUP_MOVEMENT_UPDATE_DELAY;

                var lead = levelManager.LeadCharacter;

                //follow when in mode walk and not docked
                if (LevelManager.CurrentGameState == GameState.Realtime && !levelManager.Boat.CanDock())
                {
                    //get the speed of the lead character
                    float leadSpeed = lead.CurrentSpeed();
                    var t = lead.transform;
                    int i = 0; // loop index
                    // The count of followers is needed to tell which follower stands last in line.
                    int n = levelManager.Party.Count(p => p.ShouldFollow); // quantity of followers

                    for (int p = 0; p < levelManager.Party.Count; ++p)
                    {
                        var follower = levelManager.Party[p];

                        if (!follower.ShouldFollow)
                        {
                            continue; // Skip player
                        }

                        float sqrDist = (follower.transform.position - t.position).sqrMagnitude;
                        // Allowed distance grows by one every two followers: followers 0 and 1 get
                        // 3 units, 2 and 3 get 4, and so on.
                        int maxAmount = 3 + i / 2;

                        // follower is not too far away from lead character
                        if (sqrDist < maxAmount * maxAmount)
                        {
                            // A close follower still counts toward the index, so later followers
                            // keep their place in line.
                            i += 1;
                            continue;
                        }

                        // Arrange in line from lead character, half to right, half to left
                        var destination = t.position - (maxAmount - 1) * t.forward;
                        
                        //Add some deviation for each characters that are not the last standing in line
                        if (i + 1 != n || i % 2 != 0)
                        {
                            destination += t.right * (i % 2 == 0 ? -1 : 1); 
                            destination += new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0, UnityEngine.Random.Range(-0.5f, 0.5f)); 
                        }

                        // Destinations inside a forbidden zone are skipped, so that follower stays
                        // put this tick.
                        if (IsAllowedToFollowTo(destination))
                        {
                            // A follower more than maxAmount + 2 units away matches the lead's
                            // speed; otherwise -1 is passed instead.
                            follower.GoToPositionFollow(destination, sqrDist > (maxAmount + 2) * (maxAmount + 2) ? leadSpeed : -1);
                        }

                        i += 1;
                    }
                }
            }
        }

        private bool IsAllowedToFollowTo(Vector3 position)
        {
            for (int i = 0; i < forbiddenFollowZones.Length; ++i)
            {
                // Uses the axis-aligned world bounds of the collider, so rotated boxes cover a
                // larger area than their shape.
                if (forbiddenFollowZones[i].bounds.Contains(position))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
