/*
 * Starts an FMOD event silently, then each frame sets its volume from an AnimationCurve evaluated
 * on how close a fixed party character is; on destroy the event fades out.
 */
using VeldeFen.Highwater.Game.Characters;
using FMODUnity;
using UnityEngine;

namespace VeldeFen.Highwater.Sound
{
  public class VolumeProximityDetector : MonoBehaviour
  {
    [SerializeField] float min;
    [SerializeField] float max;
    public EventReference eventRef;
    [SerializeField] AnimationCurve curve;

    ICharacter mainCharacter;
    FMOD.Studio.EventInstance eventInstance;

    void Start()
    {
      mainCharacter = CharactersPool.GetCharacter("Party/Nikos");
      eventInstance = SoundManager.Play2DEvent(eventRef);
      eventInstance.setVolume(0);
    }

    void OnDestroy()
    {
      eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    void Update()
    {
      float distance = Vector3.Distance(mainCharacter.GetTransform().position, transform.position);
      // Proximity is 1 at min distance and 0 at max; with min 2 and max 12, a distance of 7 gives
      // curve(0.5) as the volume.
      eventInstance.setVolume(curve.Evaluate(1 - Mathf.Clamp01((distance - min) / (max - min))));
    }
  }
}
