using UnityEngine;

/// <summary>
/// Camera Billboard script for Minimap
/// </summary>
public class Billboard : MonoBehaviour
{
    /// <summary>
    /// Sets fix position of Camera
    /// </summary>
    [SerializeField]
    private bool useStaticBilboard;
    private Camera mainCamera;

    /// <summary>
    /// Start is called before the first frame update
    /// </summary>
    void Start()
    {
        mainCamera = Camera.main;
    }

    /// <summary>
    /// Lateouodate is called after every other update
    /// </summary>
    void LateUpdate()
    {
        // Either turns toward the camera position or copies its rotation. Camera.main is read once
        // in Start, so a main camera must exist by then.
        if(!useStaticBilboard)
            transform.LookAt(mainCamera.transform);
        else
            transform.rotation = mainCamera.transform.rotation;
            
        // Keeps only yaw so the object stays upright when the camera looks down.
        transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
    }
}
