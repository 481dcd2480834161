/*
 * Draws a compass that places one marker per nearby enabled dock and per active quest location.
 * Each marker is placed by the target's horizontal bearing against the main camera's facing and by
 * its horizontal distance from the boat. Each LateUpdate hides every marker and then reuses them
 * in order, docks first and then quest locations, through one shared index. While the boat reports
 * it cannot dock, the compass and its background stay hidden. Quest announcements refresh
 * important locations, and input-user changes rescale the compass.
 */
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.Game.Realtime.Docks;
using VeldeFen.Highwater.Game.Realtime.Locations;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.UI.Tutorial;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem.Users;
using UnityEngine.UI;
using static VeldeFen.Highwater.UI.Tutorial.TutorialData;

namespace VeldeFen.Highwater.UI.HUD
{
    public class CompassUI : MonoBehaviour, ITutorialElement
    {
        [SerializeField] private BoatController boat;
        /// <summary>
        /// Marker pool. It must hold at least one image, because new markers are cloned from the
        /// first entry. It only grows and is never trimmed.
        /// </summary>
        [SerializeField] private List<Image> markers;
        private Image background;
        private const float DISTANCE_MAX_ON_COMPASS = 50f;
        public const float DISTANCE_MIN_ON_COMPASS = 10f;
        private const float DISTANCE_SCALE_DIFF = 40f;
        private const float MIN_DOCK_DISTANCE_FULL_COMPASS_VISIBLE = 200f;
        private const float MIN_DOCK_DISTANCE = 250f;
        private const float DOCK_DISTANCE_FADE_IN_DIFF = 50f;
        /// <summary>
        /// Squared 250-unit radius, so docks can be culled by comparing sqrMagnitude without taking
        /// a square root.
        /// </summary>
        private const float MIN_SQUARE_FOR_DOCKS = 250f * 250f;
        private RectTransform rectTransform;
        private Camera mainCamera;

        private void Awake()
        {
            rectTransform = (RectTransform)transform;
            mainCamera = Camera.main;
            TryGetComponent(out background);
            // Both are static events and are unsubscribed in OnDestroy; otherwise they would keep
            // referencing a destroyed component.
            QuestStateChangeAnnouncer.OnChange += OnQuestUpdated;
            InputUser.onChange += OnInputUserChanged;
            RefreshScale();
        }

        private void OnInputUserChanged(InputUser user, InputUserChange change, UnityEngine.InputSystem.InputDevice arg3)
        {
            RefreshScale();
        }

        private void RefreshScale()
        {
            // Shrinks the compass to 70% while keyboard or controller input is in use, and
            // restores full size otherwise.
            transform.localScale = (InputManager.IsKeyboardInUse || InputManager.IsControllerInUse ? 0.7f : 1f) * Vector3.one;
        }

        private void OnDestroy()
        {
            QuestStateChangeAnnouncer.OnChange -= OnQuestUpdated;
            InputUser.onChange -= OnInputUserChanged;
        }

        public void OnQuestUpdated()
        {
            for (int i = 0; i < LocationsPool.ImportantLocations.Count; i++)
                LocationsPool.ImportantLocations[i].RefreshQuestState();
        }

        private void LateUpdate()
        {
            //Hide all markers
            for (int i = 0; i < markers.Count; i++)
                markers[i].enabled = false;

            if (!boat.CanDock())
            {
                background.enabled = false;
                return;
            }

            background.enabled = true;

            var playerPos = boat.transform.position;
            var cameraDirection = mainCamera.transform.forward;

            //Ignore height difference. We only need the horizontal to make everything right.
            playerPos.y = 0f;
            cameraDirection.y = 0f;

            //Update markers positions
            var jj = 0;
            for (int i = 0; i < LocationsPool.Docks.Count; i++)
            {
                var dock = LocationsPool.Docks[i];
                if (!dock.enabled)
                    continue;

                Vector3 dockPosition = dock.GetBoatDockingPosition();
                dockPosition.y = 0f;

                //Distance culling by square just to save calcs
                if ((dockPosition - playerPos).sqrMagnitude > MIN_SQUARE_FOR_DOCKS)
                    continue;

                // When every pooled marker is already in use this frame, a clone of the first
                // marker is parented under the compass and appended, so indexing never runs past
                // the list.
                if (jj == markers.Count)
                    markers.Add(Instantiate(markers[0], rectTransform));

                PositionMarker(markers[jj++], dockPosition, playerPos, cameraDirection, false);
            }

            for (int i = 0; i < LocationsPool.ImportantLocations.Count; i++)
            {
                var location = LocationsPool.ImportantLocations[i];
                if (!location.IsQuestActive())
                    continue;

                Vector3 importantLocationPosition = location.GetPosition();
                importantLocationPosition.y = 0f;

                if (jj == markers.Count)
                    markers.Add(Instantiate(markers[0], rectTransform));

                // Non-optional quest locations are drawn as important: they are raised above the
                // other markers, tinted, and kept opaque.
                PositionMarker(markers[jj++], importantLocationPosition, playerPos, cameraDirection, !location.IsOptional);
            }
        }

        /// <summary>
        /// Horizontal distance maps to 0..1 as (dist - 10) / 40, so 30 units gives 0.5 and puts the
        /// marker halfway from the centre to the edge. Under 10 units the marker is hidden; beyond
        /// 50 it sits on the edge.
        /// </summary>
        private void PositionMarker(Image marker, Vector3 goalPosition, Vector3 myPosition, Vector3 cameraDirection, bool important)
        {
            var directionToTarget = goalPosition - myPosition;

            //Rotation to center the icon on the screen
            float angle = Vector3.SignedAngle(directionToTarget.normalized, cameraDirection.normalized, Vector3.up);

            //LERP POSITION
            float compassWidth2 = rectTransform.rect.width / 2f;
            float dist = directionToTarget.magnitude;
            bool tooClose = dist < DISTANCE_MIN_ON_COMPASS;
            float distance = Mathf.Clamp01(dist > DISTANCE_MAX_ON_COMPASS ? 1f : tooClose ? 0f : (dist - DISTANCE_MIN_ON_COMPASS) / DISTANCE_SCALE_DIFF);
            float compassDistance = distance * compassWidth2;
            marker.rectTransform.anchoredPosition = Quaternion.Euler(0f, 0f, angle) * Vector3.up * compassDistance; //Final position

            // Nearer markers are larger: scale runs from 7 at distance 0 down to 1 at the edge,
            // and is 4 at 0.5.
            marker.rectTransform.localScale = Vector3.one * (1f + (1f - distance) * 6f);

            var c = Color.white;
            if (important)
            {
                // Drawing important markers last keeps them above dock markers, and their colour
                // shifts from white near the centre to yellow at the edge.
                marker.transform.SetAsLastSibling();
                c = Color.Lerp(Color.white, Color.yellow, distance);
            }

            // Docks stay opaque within 200 units, then fade: alpha is 0.5 at 225 and 0 at 250, the
            // cull radius.
            if (tooClose)
                c.a = 0f;
            else if (important)
                c.a = 1f;
            else
                c.a = Mathf.Clamp01(dist < MIN_DOCK_DISTANCE_FULL_COMPASS_VISIBLE ? 1f : 1f - (dist - MIN_DOCK_DISTANCE_FULL_COMPASS_VISIBLE) / DISTANCE_MAX_ON_COMPASS);
            marker.color = c;

            marker.enabled = !tooClose;
        }

        public GameObject GetTutorialTarget(TutorialElementIdentifier identifier)
        {
            // Only the Compass identifier resolves to this object; any other identifier yields
            // null.
            return identifier == TutorialElementIdentifier.Compass
                ? gameObject
                : null;
        }
    }
}
