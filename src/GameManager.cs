/*
 * Routes exploration-scene events from the level's interactables, dock checks and level bounds to
 * the hint, realtime and realtime UI managers, all of which it takes from the LevelManager passed
 * to its constructor. NearBy keeps a table of which interactables the player is near, prunes
 * entries that no longer count, and picks a reminder conversation, a quest hint or no hint from
 * the result. OnDockInteraction sets the hint and dock button from a docking status. TurnAround is
 * a coroutine that steers the boat back inside the level bounds and teleports it if it stalls.
 */
using VeldeFen.Library.Utils;
using VeldeFen.Library.Localization;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.Game.Realtime.DriveArea;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Game.Realtime.ObservableItems;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VeldeFen.Highwater
{
    public class GameManager
    {
        private readonly HintManager hintManager;
        private readonly RealtimeManager realtimeManager;
        private readonly RealtimeUIManager rtUiManager;
        private readonly LevelManager levelManager;
        /// <summary>
        /// Maps each tracked interactable to its last reported nearness. NearBy adds and updates
        /// entries and prunes ones that no longer count.
        /// </summary>
        private Dictionary<Interactable, bool> nearInteractables = new Dictionary<Interactable, bool>();
        public GameManager(LevelManager levelManager)
        {
            this.levelManager = levelManager;
            hintManager = levelManager.GetComponent<HintManager>();
            realtimeManager = levelManager.GetComponent<RealtimeManager>();
            rtUiManager = levelManager.GetComponentInChildren<RealtimeUIManager>();
            nearInteractables.Clear();
        }
        public void OnDockInteraction(string msg, DockingStatus? dockItem)
        {
            // Hints are shown only when the active scene has this exact name. The dock button is
            // updated in every scene.
            bool notBattleScene = SceneManager.GetActiveScene().name == "Chapter_01_SunriseOverTheWasteland";
            if (dockItem != null)
            {
                switch (dockItem)
                {
                    case DockingStatus.BoatNearDock:
                        {
                            if (notBattleScene)
                                ShowHint(msg, float.PositiveInfinity);
                            break;
                        }
                    case DockingStatus.BoatInDockArea:
                        {
                            if (notBattleScene)
                                ShowHint(msg, float.PositiveInfinity);
                            rtUiManager.ShowDockButton(true);
                            break;
                        }
                    case DockingStatus.CharacterInDockArea:
                        {
                            if (notBattleScene)
                                ShowHint(msg, float.PositiveInfinity);
                            // Same as BoatInDockArea, except ShowDockButton also gets false as its
                            // second argument.
                            rtUiManager.ShowDockButton(true, false);
                            break;
                        }
                    // Any other status hides both the hint and the dock button, the same as a null
                    // status.
                    default:
                        {
                            HideHint();
                            rtUiManager.ShowDockButton(false);
                            break;
                        }
                }
            }
            else
            {
                HideHint();
                rtUiManager.ShowDockButton(false); ;
            }
        }
        public void ShowHint(string msg, float duration)
        {
            if (hintManager != null)
                hintManager.hint.Show(msg, duration);
        }
        public void HideHint()
        {
            if (hintManager != null)
                hintManager.hint.Hide();
        }
        public void NearBy(IInteractable interactable, bool isNear)
        {
            if (realtimeManager != null)
                realtimeManager.OnNearBy(interactable, isNear);
            if (rtUiManager != null)
                rtUiManager.OnNearBy(interactable, isNear);
            // Only Interactable instances are tracked. For any other IInteractable only the two
            // managers above are told.
            if ((interactable as Interactable) is Interactable i)
            {
                if (!nearInteractables.Keys.Contains(i))
                    nearInteractables.Add(i, isNear);
                else
                    nearInteractables[i] = isNear;
                // Pruning runs after the update, so the entry just written can be removed at once.
                // An uncollected Collectable or an active QuestObstacle still falls through to the
                // activeInHierarchy check.
                nearInteractables.RemoveAll((i) =>
                {
                    if (i is Collectable c)
                    {
                        if (c.Collected) return true;
                    }
                    else if (i is QuestObstacle q)
                    {
                        if (!q.IsActive) return true;
                    }
                    return !i.gameObject.activeInHierarchy;
                });
                // True when any remaining entry is near, not just the one that raised this call.
                // Find returns false when no value is true or the table is empty.
                bool isNearInteractable = nearInteractables.Values.ToList().Find((b) => b);
                if (isNearInteractable)
                {
                    // A pending reminder takes priority. The early return also skips the
                    // interact-button update below.
                    if (i.ReminderConversation != string.Empty && !i.RelatedQuestsCompleted())
                    {
                        levelManager.ShowQuestInfoConversation(i.ReminderConversation);
                        return;
                    }
                    else if (i.mandatoryQuest.quest != string.Empty)
                    {
                        string text = QuestLog.GetQuestDescription(i.mandatoryQuest.quest);
                        // Thai description text goes through ThaiFontAdjuster before it is shown.
                        if (LocalizationManager.Instance.currentLanguage == SystemLanguage.Thai)
                            text = ThaiFontAdjuster.Adjust(text);
                        ShowHint(text, float.PositiveInfinity);
                    }

                }
                else
                {
                    HideHint();
                }
                // Reminder observables never show the interact button, even when they are near.
                isNearInteractable &= i is not ReminderObservable;
                ShowInteractingButton(isNearInteractable, i is PhotoshootObservable);
            }
        }

        public void ShowInteractingButton(bool show, bool isPhotoshootObservable = false)
        {
            rtUiManager.ShowInteractingButton(show, isPhotoshootObservable);
        }

        public void OnSceneLoading()
        {
            rtUiManager.ShowLoadingScreen();
        }
        public IEnumerator TurnAround(LevelBounds levelBounds, BoatController boat)
        {
            // The flag stays set for the whole manoeuvre. It is cleared only at the end, after the
            // loop exits by returning in bounds or by teleporting.
            levelBounds.InReturnManoeuvre = true;
            Transform boatTransform = boat.transform;
            const float delay = 0.25f;
            float stayTimer = 0f;
            const float StayDuration = 1f;
            float turnAroundTime = 0f;
            const float maxTurnAroundTime = 15f;
            Vector2 direction;
            while (!levelBounds.CheckIfInBounds())
            {
                Vector3 closestPoint = levelBounds.GetClosestPoint(boat.Position);
                Vector3 closestPointLocal = boatTransform.InverseTransformPoint(closestPoint);
                // Drives straight ahead when already facing the closest in-bounds point. Otherwise
                // it steers toward the side that point lies on, using the sign of its local x.
                direction = IsGoingToward(closestPoint, boatTransform) ? Vector2.up : new Vector2(Mathf.Sign(closestPointLocal.x), 0);
                realtimeManager.OnMove(direction, true);
                Vector3 lastPosition = boatTransform.position;
                yield return new WaitForSeconds(delay);
                turnAroundTime += delay;
                // A step counts as stalled if the boat moved less than 0.1 in 0.25 s, or once 15 s
                // have passed in total. Four stalled steps in a row make up StayDuration, which
                // triggers a teleport. After 15 s every step counts, so the teleport comes by
                // about 16 s.
                if (GeometryUtils.AreCloseEnough(lastPosition, boatTransform.position, 0.1f) || turnAroundTime > maxTurnAroundTime)
                {
                    stayTimer += delay;
                    if (stayTimer >= StayDuration)
                    {
                        realtimeManager.OnMove(Vector2.zero, true);
                        yield return boat.StartCoroutine(boat.TeleportBoat());
                        break;
                    }
                    continue;
                }
                // Any step with real movement before the time limit restarts the stall count.
                stayTimer = 0;
            }
            realtimeManager.OnMove(Vector2.zero, true);
            levelBounds.InReturnManoeuvre = false;
        }

        private bool IsGoingToward(Vector3 position, Transform t)
        {
            // True when the target lies within about 45.6 degrees of the heading, since 0.7 is the
            // cosine. A target at the boat's own position normalizes to zero, so the result is
            // false.
            return Vector3.Dot((position - t.position).normalized, t.forward) > .7f;
        }
    }
}
