using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Stealth Detector responsible to detect the boat passing between towers on the way to the captain
/// </summary>
public class StealthDetector : MonoBehaviour
{
    /// <summary>
    /// Seconds between checks. Each check that sights the target takes this much off the counter.
    /// </summary>
    private const float IntervalOfDetection = 0.25f;

    /// <summary>
    /// The maximum distance to detect the target (in meters)
    /// </summary>
    [SerializeField]
    private float distance = 100;

    /// <summary>
    /// The interval in seconds to wait before attract a target or escape
    /// </summary>
    [SerializeField]
    private float escapeTime = 5;

    /// <summary>
    /// The Target to detect
    /// </summary>
    [SerializeField]
    private Transform target;
    
    /// <summary>
    /// Example: escapeTime 5 with 0.25 s checks needs 20 consecutive sightings before onCaptured
    /// fires.
    /// </summary>
    private float _stealthTimeCounter;
    private Collider _collider;

    [SerializeField]
    private UnityEvent onCaptured;

    /// <summary>
    /// Sets the Collider and starts CoRoutine
    /// </summary>
    private void Start()
    {
        _collider = GetComponent<Collider>();
        _stealthTimeCounter = escapeTime;

        StartCoroutine(DetectTarget());
    }

    /// <summary>
    /// Coroutine methods which wait for a specific Intervall then executes another method
    /// In this case if the Unit is in range of the Detector with a raycast
    /// </summary>
    /// <returns></returns>
    private IEnumerator DetectTarget()
    {
        while (enabled)
        {
            if (VeldeFen.Library.Utils.GeometryUtils.AreCloseEnough(transform.position, target.position, distance))
            {
                // The detector's own collider is turned off so the ray cannot hit it. It is
                // re-enabled after the cast.
                _collider.enabled = false;
                var direction = (target.transform.position - transform.position).normalized;

                if (Physics.Raycast(transform.position, direction, out var hit, distance)
                    && hit.transform == target
                   )
                {
                    _stealthTimeCounter -= IntervalOfDetection;
                    Debug.DrawRay(transform.position, direction * hit.distance, Color.yellow);
                }
                else
                {
                    // A blocked or missed ray resets the counter, so sightings must be
                    // uninterrupted.
                    _stealthTimeCounter = escapeTime;
                    Debug.DrawRay(transform.position, direction * hit.distance, Color.white);
                }

                _collider.enabled = true;

                if (_stealthTimeCounter <= 0)
                {
                    onCaptured?.Invoke();
                    // Coroutines keep running on a disabled component, so the while condition ends
                    // the loop after this wait. Capture fires once.
                    enabled = false;
                }
            }
            else
            {
                // Leaving range also resets the counter.
                _stealthTimeCounter = escapeTime;
            }

            yield return new WaitForSeconds(IntervalOfDetection);
        }
    }
}
