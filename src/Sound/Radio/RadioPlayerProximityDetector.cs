/*
 * Each frame, scales the radio's volume by the distance between a fixed party character and this
 * object, and skips this while FMOD reports the radio paused.
 */
using VeldeFen.Highwater.Game.Characters;
using UnityEngine;

namespace VeldeFen.Highwater.Sound.Radio
{
  public class RadioPlayerProximityDetector : MonoBehaviour
  {
    [SerializeField] float min;
    [SerializeField] float max;

    ICharacter mainCharacter;

    void Start()
    {
      mainCharacter = CharactersPool.GetCharacter("Party/Nikos");
    }

    // Update is called once per frame
    void Update()
    {
      if (RadioPlayer.Instance.IsPaused)
      {
        return;
      }
      float distance = Vector3.Distance(mainCharacter.GetTransform().position, transform.position);
      // A distance of min or less gives 1 and max or more gives 0, before RadioPlayer's 0.3 floor;
      // min 2, max 12, distance 7 gives 0.5.
      RadioPlayer.Instance.SetProximityVolume(1 - Mathf.Clamp01((distance - min) / (max - min)));
    }
  }
}
