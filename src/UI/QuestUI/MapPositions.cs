/*
 * Places the boat and lead character icons on a quest map by converting world positions into map
 * anchored positions. For each position it picks the two markers nearest horizontally and uses
 * their map-to-world distance ratio as a scale. It then offsets from the nearest marker and
 * rotates that offset by the level's map angle.
 */
using VeldeFen.Library.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.QuestUI
{
    public class MapPositions : MonoBehaviour
    {
        [SerializeField]
        private Image leadCharacter;

        [SerializeField]
        private Image boat;

        public void Show(LevelQuestPair levelQuestPair, Vector3 boatPos, Vector3 leadCharacterPos, Sprite charcterSprite)
        {
            // Two distinct markers are needed for the scale ratio. With fewer, an error is logged
            // and both icons keep their previous positions.
            if (levelQuestPair.markers.Count < 2)
            {
                Debug.LogError($"NEED MORE MARKERS");
                return;
            }
             
            leadCharacter.sprite = charcterSprite;
            Vector2 boatPosOnMap = GetMapPos(boatPos, levelQuestPair.markers, levelQuestPair.mapOrientationAngle);
            Vector2 leadPosOnMap = GetMapPos(leadCharacterPos, levelQuestPair.markers, levelQuestPair.mapOrientationAngle); 

            leadCharacter.rectTransform.anchoredPosition = leadPosOnMap;
            boat.rectTransform.anchoredPosition = boatPosOnMap;
        }

        private Vector2 GetMapPos(Vector3 worldPos, List<LevelQuestMarker> markers, float angle)
        {
            //Find closest marker
            float shortestDistance = float.MaxValue;
            // Strict comparison means that on a tie the lower index wins.
            int shortestDistanceInd = 0;
            for (int i = 0; i< markers.Count; i++)
            {
                float currentDist = GeometryUtils.HorizontalDistance(markers[i].worldMarkerPos, worldPos);
                if (shortestDistance > currentDist)
                {
                    shortestDistance = currentDist;
                    shortestDistanceInd = i;
                }
            }

            //Find closest marker that is not the same as the closest marker
            shortestDistance = float.MaxValue;
            int otherClosesDistanceInd = 0;
            for (int i = 0; i < markers.Count; i++)
            {
                // Skipping the nearest index keeps the two markers distinct, so the ratio compares
                // two different marker pairs.
                if (i != shortestDistanceInd)
                {
                    float currentDist = GeometryUtils.HorizontalDistance(markers[i].worldMarkerPos, worldPos);
                    if (shortestDistance > currentDist)
                    {
                        shortestDistance = currentDist;
                        otherClosesDistanceInd = i;
                    }
                }
            }

            //Do quick maths to get the relative position
            float ratio = Vector2.Distance(markers[shortestDistanceInd].mapMarkerPos, markers[otherClosesDistanceInd].mapMarkerPos) / GeometryUtils.HorizontalDistance(markers[shortestDistanceInd].worldMarkerPos, markers[otherClosesDistanceInd].worldMarkerPos);

            // ratio is map units per world unit, and world y is dropped so x and z form the plane.
            // Example: marker A at world (0,0,0), map (100,100) and marker B at world (10,0,0),
            // map (150,100) give a ratio of 50/10 = 5. A point at world (2,0,4) then gives an
            // offset of (2,4)*5 = (10,20), and with angle 0 the result is (100-10, 100-20) =
            // (90,80).
            Vector2 relativeDifference = new Vector2(worldPos.x, worldPos.z);
            Vector2 posMarker = new Vector2(markers[shortestDistanceInd].worldMarkerPos.x, markers[shortestDistanceInd].worldMarkerPos.z);

            Vector2 relativePos = (relativeDifference - posMarker) * ratio;

            //Rotate based on angle of map
            relativePos = RotateVector2(relativePos, angle * Mathf.Deg2Rad);

            // Subtracting the offset from the nearest marker means that at angle 0 the map axes
            // run opposite to world x and z. An angle of 180 degrees turns the example into
            // (110,120).
            return markers[shortestDistanceInd].mapMarkerPos - relativePos;
        }

        /// <summary>
        /// Rotates counterclockwise by delta radians with the standard 2D rotation matrix, so (1,0)
        /// rotated by 90 degrees becomes (0,1).
        /// </summary>
        private Vector2 RotateVector2(Vector2 v, float delta)
        {
            return new Vector2(
                v.x * Mathf.Cos(delta) - v.y * Mathf.Sin(delta),
                v.x * Mathf.Sin(delta) + v.y * Mathf.Cos(delta)
            );
        }
    }
}
