/*
 * Plays a positional wedding track at this object while a fixed party character is within 1.2 ×
 * max, stopping it when they leave, and switches once to a second track while swapping two scene
 * objects. The switch is saved: ApplyData restores it through SwitchMelody, and Start chooses the
 * default organ track only when no saved data was applied.
 */
using VeldeFen.Highwater.Game.Characters;
using FMODUnity;
using PixelCrushers;
using UnityEngine;

namespace VeldeFen.Highwater.Sound
{
  public class WeddingPlayer : Saver
  {
    public EventReference weddingOrganRef;
    public EventReference weddingJamRef;
    [SerializeField] GameObject wedding;
    [SerializeField] GameObject party;
    [SerializeField] float min;
    [SerializeField] float max;

    ICharacter mainCharacter;
    FMOD.Studio.EventInstance soundEvent;
    EventReference activeEvent;
    bool isPlaying;
    Data saveData;

    // Start is called before the first frame update
    void Start()
    {
      mainCharacter = CharactersPool.GetCharacter("Party/Nikos");
      if(saveData == null)
      {
        activeEvent = weddingOrganRef;
      }
    }

    void LateUpdate()
    {
      // With max 20 the track starts within 24 units and stops immediately beyond that.
      if (Vector3.Distance(mainCharacter.GetTransform().position, transform.position) < max * 1.2)
      {
        if (!isPlaying)
        {
          soundEvent = SoundManager.Play3DEvent(activeEvent, transform);
          isPlaying = true;
        }
      }
      else
      {
        if (isPlaying)
        {
          soundEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
          isPlaying = false;
        }
      }
    }

    public void SwitchMelody()
    {
      activeEvent = weddingJamRef;
      // Fades the current track out and starts the jam track at once, marking it playing so
      // LateUpdate does not start a second copy.
      soundEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
      soundEvent = SoundManager.Play3DEvent(activeEvent, transform);
      isPlaying = true;
      wedding.SetActive(false);
      party.SetActive(true);
    }

    void OnDestroy()
    {
      soundEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public override void OnDisable()
    {
      base.OnDisable();
      soundEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public override string RecordData()
    {
      var d = new Data()
      {
        isWedding = activeEvent.Equals(weddingJamRef)
      };
      return JsonUtility.ToJson(d);
    }

    public override void ApplyData(string s)
    {
      if (!string.IsNullOrEmpty(s))
      {
        // An empty string leaves the default organ track in place.
        saveData =  JsonUtility.FromJson<Data>(s);
        if (saveData.isWedding)
        {
          SwitchMelody();
        }
      }
    }
    public class Data
    {
      public bool isWedding;
    }
  }
}
