/*
 * Runs the transition out of an area once the boat or the character reaches its docking bounds. A
 * coroutine polls every 0.1 seconds. With executeOnReach set, it runs the interaction as soon as
 * the player is ready. Otherwise it updates prompt messages and a highlight object as the player
 * moves in and out of range. ExecuteInteraction hands FinishExecution as a callback to the first
 * conditional cinematic that agrees to play, or calls it at once when none does. FinishExecution
 * raises the static OnSceneLoad event, plays the optional exit cinematic and camera, and disables
 * the component, which ends the polling loop.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace VeldeFen.Highwater.Scenes
{
    /// <summary>
    /// Serializable holder for the scene name that FinishExecution sends through OnSceneLoad.
    /// </summary>
    [System.Serializable]
    public class GameScene
    {
        [SerializeField] public string name;
    }

    public class LoadSceneArea : TransitionArea
    {
        /// <summary>
        /// Range passed to Boat.NearDockingArea; beyond it the highlight object is switched off.
        /// </summary>
        [SerializeField] private float showBoatHighlightDistance = 50f;
        /// <summary>
        /// When false, the polling loop exits on its first check, so the area neither auto-executes
        /// nor updates prompts.
        /// </summary>
        [SerializeField] private bool checkPeriodically = true;
        [SerializeField] private string nearLoadSceneDockMessage = "Enter circle to load next scene.";
        [SerializeField] private string loadSceneDockingMessage = "Press button to go to next scene";
        [SerializeField] private GameScene sceneToLoad;
        /// <summary>
        /// Checked against this transform by both Boat.InDockArea and Character.InDockArea.
        /// </summary>
        [SerializeField] public Bounds dockingBounds;
        [SerializeField] private GameObject boatDockPositionHighlight;
        [SerializeField] private PlayableDirector exitCinematic;
        [SerializeField] private CinemachineVirtualCamera exitCamera;
        [SerializeField] private bool showDockingPointer;
        [SerializeField] private List<ConditionalCinematic> endCinematic;
        /// <summary>
        /// When true, being ready runs ExecuteInteraction directly and CheckToShowButton is never
        /// called.
        /// </summary>
        [SerializeField] private bool executeOnReach = false;

        /// <summary>
        /// Static, so a subscriber hears every area in the scene and receives the sceneToLoad name.
        /// </summary>
        public static event System.Action<string> OnSceneLoad;

        private void Reset()
        {
            // Editor default is a unit box at the local origin, so the bounds never start with
            // zero size.
            dockingBounds = new Bounds(Vector3.zero, Vector3.one);
        }

        private void Start()
        {
            // Start runs once per component, so after the loop ends because the component was
            // disabled, re-enabling it does not restart polling.
            StartCoroutine(PeriodicCharacterCheck());
        }

        /// <summary>
        /// One shared cached wait object, so the loop allocates nothing on each pass.
        /// </summary>
        private static readonly WaitForSeconds _WAIT_INTERVAL = new(0.1f);

        private IEnumerator PeriodicCharacterCheck()
        {
            // The first check happens one frame after Start.
            yield return null;
            while (enabled && checkPeriodically)
            {
                if (executeOnReach)
                {
                    if (IsReadyForDocking())
                    {
                        ExecuteInteraction();
                        // Disabling here stops the loop even when a cinematic defers
                        // FinishExecution, so the interaction cannot run twice.
                        enabled = false;
                    }
                }
                else
                {
                    CheckToShowButton();
                }
               
                yield return _WAIT_INTERVAL;
            }
        }

        private void CheckToShowButton()
        {
            // IsReadyForDocking also raises enter and leave messages as a side effect, so it is
            // called on every pass.
            OnNearBy(this, IsReadyForDocking());
            bool showBoatHighlight = Boat.NearDockingArea(transform, showBoatHighlightDistance) && showDockingPointer;
            // The near-dock message is sent only on the pass when the highlight is about to turn
            // on, because it is still inactive at this point.
            if (showBoatHighlight && !boatDockPositionHighlight.activeSelf && !shouldIgnoreNextWater)
            {
                currentDockingStatus = DockingStatus.BoatNearDock;
                OnAreaInteraction(this, nearLoadSceneDockMessage, currentDockingStatus);
            }

            if (!showBoatHighlight)
            {
                // Leaving highlight range clears the suppression, so the next approach shows the
                // highlight again.
                shouldIgnoreNextWater = false;
            }

            boatDockPositionHighlight.SetActive(showBoatHighlight && !shouldIgnoreNextWater);

            // This is the falling edge: the highlight was shown on the last pass and the boat is
            // now out of range, so the message is cleared.
            if (lastShouldShowWater && !showBoatHighlight)
            {
                currentDockingStatus = null;
                OnAreaInteraction(this, null, currentDockingStatus);
            }

            lastShouldShowWater = showBoatHighlight && !shouldIgnoreNextWater;
        }

        /// <summary>
        /// The boat path is tried first: the boat must be able to dock and be inside the bounds.
        /// The character is checked only when the boat cannot dock. Messages fire only when
        /// readiness changes. For example, the boat enters and the BoatInDockArea message is sent
        /// once, later passes that are still ready send nothing, and leaving sends null.
        /// </summary>
        protected override bool IsReadyForDocking()
        {
            var inEnterArea = Boat.CanDock();
            var isReady = inEnterArea && Boat.InDockArea(dockingBounds, transform);

            if (isReady && !lastCheckResult)
            {
                currentDockingStatus = DockingStatus.BoatInDockArea;
                OnAreaInteraction(this, loadSceneDockingMessage, currentDockingStatus);
            }
            else if (!inEnterArea)
            {
                // If the boat can dock but is outside the bounds, this branch is skipped and the
                // character's position is ignored.
                isReady = !inEnterArea && Character.InDockArea(dockingBounds, transform);
                if (isReady && !lastCheckResult)
                {
                    currentDockingStatus = DockingStatus.CharacterInDockArea;
                    OnAreaInteraction(this, loadSceneDockingMessage, currentDockingStatus);
                }
            }

            if (!isReady && lastCheckResult)
            {
                currentDockingStatus = null;
                OnAreaInteraction(this, null, currentDockingStatus);
            }

            // Stored so the next call can detect rising and falling edges.
            lastCheckResult = isReady;
            
            return isReady;
        }

        public override void ExecuteInteraction()
        {
            // Cinematics are tried in list order. The first whose PlayWithCallback returns true
            // wins, and the rest are not tried.
            if (endCinematic.Count > 0)
            {
                bool shouldPlayCinematic = false;
                for (int i = 0; i < endCinematic.Count; i++)
                {
                    if (endCinematic[i].PlayWithCallback(FinishExecution))
                    {
                        shouldPlayCinematic = true;
                        break;
                    }
                }
                if(shouldPlayCinematic){
                    // Clears the prompt while the cinematic plays; FinishExecution runs later from
                    // its callback, and base.ExecuteInteraction is not called on this path.
                    OnAreaInteraction(this, null, null);
                    return;
                }
            }
            FinishExecution();
            base.ExecuteInteraction();
        }

        private void FinishExecution()
        {
            // The event is raised before the exit cinematic and camera are started.
            OnSceneLoad?.Invoke(sceneToLoad.name);
            currentDockingStatus = null;
            OnAreaInteraction(this, null, null);
            if (exitCinematic != null)
            {
                exitCinematic.Play();
            }

            if (exitCamera != null)
            {
                // Cinemachine makes the highest-priority virtual camera live, so this large value
                // puts the exit camera in front of others with lower priority.
                exitCamera.Priority = 200000;
            }

            enabled = false;
        }
    }
}
