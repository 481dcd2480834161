/*
 * While this component is enabled the assigned Rigidbody is kinematic and interpolated; disabling
 * it makes the body non-kinematic again with no interpolation.
 */
using UnityEngine;

/// <summary>
/// Keep boat in position during Cinematic 
/// </summary>
public class BoatCinematicFix : MonoBehaviour
{
    [SerializeField] 
    private Rigidbody rigidbody; 

    private void OnEnable()
    {
        rigidbody.isKinematic = true;
        rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
    }

    private void OnDisable()
    {
        rigidbody.isKinematic = false;
        rigidbody.interpolation = RigidbodyInterpolation.None;
    }
}
