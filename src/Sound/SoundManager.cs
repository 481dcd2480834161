/*
 * Static helpers that create an FMOD event instance, set any given parameters by name, start it,
 * release it and return the handle, either as 2D sound or placed at a transform. As a component it
 * also plays a water ambience event for its own lifetime. Releasing lets FMOD destroy each
 * instance once it stops, while callers can still stop, pause or adjust it through the returned
 * handle until then.
 */
using FMODUnity;
using UnityEngine;

namespace VeldeFen.Highwater.Sound
{
  public class SoundManager : MonoBehaviour
  {
    [SerializeField]
    bool playWaterAmbience = true;
    [SerializeField]
    public EventReference waterSoundsRef;
    FMOD.Studio.EventInstance waterInstance;

    void Start()
    {
      if(playWaterAmbience)
      waterInstance = Play2DEvent(waterSoundsRef);
    }

    void OnDestroy()
    {
      waterInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    /// <summary>
    /// Takes an event path string, such as the event:/ paths RadioPlayer passes.
    /// </summary>
    public static FMOD.Studio.EventInstance Play2DEvent(string eventName, FmodParam[] parameters = null)
    {
      var soundEvent = FMODUnity.RuntimeManager.CreateInstance(eventName);

      if (parameters != null)
      {
        foreach (var p in parameters)
        {
          soundEvent.setParameterByName(p.paramName, p.paramValue);
        }
      }
      // Parameters are applied before start, so playback begins with them.
      soundEvent.start();
      soundEvent.release();
      return soundEvent;
    }

    public static FMOD.Studio.EventInstance Play2DEvent(EventReference eventReference, FmodParam[] parameters = null)
    {
      var soundEvent = FMODUnity.RuntimeManager.CreateInstance(eventReference);

      if (parameters != null)
      {
        foreach (var p in parameters)
        {
          soundEvent.setParameterByName(p.paramName, p.paramValue);
        }
      }
      soundEvent.start();
      soundEvent.release();

      return soundEvent;
    }

    public static FMOD.Studio.EventInstance Play3DEvent(string eventName, Transform transform, FmodParam[] parameters = null)
    {
      var soundEvent = FMODUnity.RuntimeManager.CreateInstance(eventName);

      if (parameters != null)
      {
        foreach (var p in parameters)
        {
          soundEvent.setParameterByName(p.paramName, p.paramValue);
        }
      }

      // The position is taken once from the transform at start and is not updated if the transform
      // moves later.
      soundEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));

      soundEvent.start();
      soundEvent.release();
      return soundEvent;
    }

    public static FMOD.Studio.EventInstance Play3DEvent(EventReference eventReference, Transform transform, FmodParam[] parameters = null)
    {
      var soundEvent = FMODUnity.RuntimeManager.CreateInstance(eventReference);

      if (parameters != null)
      {
        foreach (var p in parameters)
        {
          soundEvent.setParameterByName(p.paramName, p.paramValue);
        }
      }

      soundEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));

      soundEvent.start();
      soundEvent.release();
      return soundEvent;
    }


  }
}
