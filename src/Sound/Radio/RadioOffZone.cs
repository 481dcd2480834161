/*
 * Pauses the shared radio while a collider tagged Dialog enters this trigger, and resumes it when
 * that collider leaves.
 */
using UnityEngine;

namespace VeldeFen.Highwater.Sound.Radio
{
  [RequireComponent(typeof(Collider))]
  public class RadioOffZone : MonoBehaviour
  {
    const string DIALOG_TAG = "Dialog";

    /// <summary>
    /// Relies on RadioPlayer.Instance having been set by a RadioPlayer's Awake.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
      if (other.CompareTag(DIALOG_TAG))
      {
        RadioPlayer.Instance.PlayPauseRadio(false);
      }
    }

    private void OnTriggerExit(Collider other)
    {
      if (other.CompareTag(DIALOG_TAG))
      {
        RadioPlayer.Instance.PlayPauseRadio(true);
      }
    }
  }
}
