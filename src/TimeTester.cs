/*
 * Enabling sets game time to normal speed, and disabling slows it to a tenth.
 */
using UnityEngine;

public class TimeTester : MonoBehaviour
{
    private void OnEnable()
    {
        Time.timeScale = 1;
    }

    private void OnDisable()
    {
        Time.timeScale = 0.1f;
    }
}
