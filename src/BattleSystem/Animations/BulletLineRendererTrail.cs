/*
 * Draws a line from a start point to an end point each frame and animates this object out to a
 * target and back. Hook flies the object to the target in about a fifth of a second and parents it
 * there. UnHook detaches it, pulls it back toward the start, resets the end point, and then
 * disables the component so Update stops.
 */
using System.Collections;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Animations
{
    public class BulletLineRendererTrail : MonoBehaviour
    {
        [SerializeField] LineRenderer lineRenderer;
        [SerializeField] Transform startPoint;
        [SerializeField] Transform endPoint;

        Transform endParent;
        readonly static WaitForEndOfFrame _WAIT_FOR_UPDATE = new WaitForEndOfFrame();

        void Awake()
        {
            // Cached so UnHook can return the end point to its original parent.
            endParent = endPoint.parent;
        }

        private void OnEnable()
        {
            var startPos = startPoint.position;
            endPoint.position = startPos;
            lineRenderer.SetPosition(0, startPos);
            lineRenderer.SetPosition(1, startPos);
            lineRenderer.enabled = true;
        }

        void Update()
        {
            lineRenderer.SetPosition(0, startPoint.position);

            lineRenderer.SetPosition(1, endPoint.position);

        }

        public IEnumerator Hook(Transform target)
        {
            enabled = true;
            transform.SetParent(null, true);
            transform.LookAt(target.position);
            float t = 0f;
            var startP = startPoint.position;
            while (t < 1f)
            {
                yield return _WAIT_FOR_UPDATE;
                // Advancing t by five per second makes the move last about 0.2 s, for example six
                // frames at 30 fps.
                t += Time.deltaTime * 5f;
                transform.position = Vector3.Lerp(startP, target.position, t);
            }
            transform.position = target.position;
            transform.SetParent(target, true);
        }

        public IEnumerator UnHook()
        {
            transform.SetParent(null, true);

            float t = 0f;
            while (t < 1f)
            {
                yield return _WAIT_FOR_UPDATE;
                t += Time.deltaTime * 5f;
                // Moves at up to 20 units per second for the same 0.2 s, so it covers at most
                // about 4 units and may stop short of the start point.
                transform.position = Vector3.MoveTowards(transform.position, startPoint.position, Time.deltaTime * 20f);
            }
            endPoint.SetParent(endParent);
            var startPos = startPoint.position;
            endPoint.position = startPos;
            endPoint.localEulerAngles = Vector3.zero;
            lineRenderer.enabled = false;

            yield return _WAIT_FOR_UPDATE;
            enabled = false;
        }
    }
}
