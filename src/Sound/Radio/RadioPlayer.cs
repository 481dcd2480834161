/*
 * Plays the radio episode for the current level as an FMOD event with matching subtitles, and
 * pauses and resumes it in response to game-state changes, scene loads, dialog zones and
 * cinematics. StartRadio picks the episode from the active scene name, with two quest-dependent
 * overrides for Chapter 12, and PlayPauseRadio toggles it after that; nothing happens until
 * StartRadio has set hasStarted. The local isPaused flag, exposed through IsPlaying, tracks the
 * requested state, while IsPaused asks FMOD directly. As a Saver it records whether the radio
 * started, its pause state, timeline position and land filter, and ApplyData restarts the radio
 * from these.
 */
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Highwater.UI.Settings;
using VeldeFen.Library.Localization;
using VeldeFen.Library.Subtitles;
using VeldeFen.Library.Utils;
using FMOD.Studio;
using FMODUnity;
using JetBrains.Annotations;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VeldeFen.Highwater.Sound.Radio
{
  public class RadioPlayer : Saver, IPlayerSubtitle
  {
    #region Radio episodes
    /// <summary>
    /// Global FMOD Studio parameter: it is set to 1 on land and 0 otherwise, and RecordData reads
    /// it back with a 0.5 threshold.
    /// </summary>
    const string RADIO_FILTER = "Radio Exploration Filter";

    /// <summary>
    /// Scene name to event path; scenes not listed fall back to episode 10 in PlayCurrentLevelSong.
    /// The Chapter 12 entry is used only when neither quest override applies.
    /// </summary>
    private static readonly Dictionary<string, string> _RADIO_EPISODES = new()
    {
      { "Chapter_01_SunriseOverTheWasteland", RADIO_EPISODE_1 },
      { "Chapter_02_BrutalistPlayground", RADIO_EPISODE_2 },
      { "Chapter_03_RatKebabContinued", RADIO_EPISODE_3 },
      { "Chapter_04_AcrossTheTracks", RADIO_EPISODE_4 },
      { "Chapter_05_AlphavillePetroleum", RADIO_EPISODE_5 },
      { "Chapter_06_Hightower", RADIO_EPISODE_6 },
      { "Chapter_07_ChakraIsland", RADIO_EPISODE_7 },
      { "Chapter_08_ShareTheSpoils", RADIO_EPISODE_8 },
      { "Chapter_09_HumboldtBotanicalGardens", RADIO_EPISODE_9 },
      { "Chapter_10_ThePeggyUtopianMuseum", RADIO_EPISODE_10 },
      { "Chapter_11_StLukesHospital", RADIO_EPISODE_11 },
      { SPECIAL_EPISODE_LEVEL, RADIO_EPISODE_12 },
      { "DLC_Aftermath_Hightower_Drive", RADIO_EPISODE_AFTERMATH_DRIVE },
    };

    const string SPECIAL_EPISODE_LEVEL = "Chapter_12_Digidopamine";

    const string RADIO_EPISODE_1 = "event:/HPR/Song 1";
    const string RADIO_EPISODE_2 = "event:/HPR/Song 2";
    const string RADIO_EPISODE_3 = "event:/HPR/Song 3";
    const string RADIO_EPISODE_4 = "event:/HPR/Song 4";
    const string RADIO_EPISODE_5 = "event:/HPR/Song 5";
    const string RADIO_EPISODE_6 = "event:/HPR/Song 6";
    const string RADIO_EPISODE_7 = "event:/HPR/Song 7";
    const string RADIO_EPISODE_8 = "event:/HPR/Song 8";
    const string RADIO_EPISODE_9 = "event:/HPR/Song 9";
    const string RADIO_EPISODE_10 = "event:/HPR/Song 10";
    const string RADIO_EPISODE_11 = "event:/HPR/Song 11";
    const string RADIO_EPISODE_12 = "event:/HPR/Song 12";
    const string RADIO_EPISODE_13 = "event:/HPR/Song 13";
    /// <summary>
    /// Episodes 14 and 15 are not in the table; they are reached only through the Chapter 12 quest
    /// checks.
    /// </summary>
    const string RADIO_EPISODE_14 = "event:/HPR/Song 14";
    const string RADIO_EPISODE_15 = "event:/HPR/Song 15";
    const string RADIO_EPISODE_AFTERMATH_DRIVE = "event:/HPR/DLC 2 Radio";
    #endregion

    [SerializeField] SubtitlePlayer subtitlePlayer;
    /// <summary>
    /// GerRadioLocalization maps scenes to subtitle sets 1 to 12, and SetSubtitleText swaps in 14
    /// or 15 for the Chapter 12 overrides.
    /// </summary>
    [SerializeField] LocalizationSettings radioEpisode1Subtitles;
    [SerializeField] LocalizationSettings radioEpisode2Subtitles;
    [SerializeField] LocalizationSettings radioEpisode3Subtitles;
    [SerializeField] LocalizationSettings radioEpisode4Subtitles;
    [SerializeField] LocalizationSettings radioEpisode5Subtitles;
    [SerializeField] LocalizationSettings radioEpisode6Subtitles;
    [SerializeField] LocalizationSettings radioEpisode7Subtitles;
    [SerializeField] LocalizationSettings radioEpisode8Subtitles;
    [SerializeField] LocalizationSettings radioEpisode9Subtitles;
    [SerializeField] LocalizationSettings radioEpisode10Subtitles;
    [SerializeField] LocalizationSettings radioEpisode11Subtitles;
    [SerializeField] LocalizationSettings radioEpisode12Subtitles;
    [SerializeField] LocalizationSettings radioEpisode13Subtitles;
    [SerializeField] LocalizationSettings radioEpisode14Subtitles;
    [SerializeField] LocalizationSettings radioEpisode15Subtitles;

    public EventReference radioPlayRef;
    public EventReference radioPauseRef;

    /// <summary>
    /// Real time of the last automatic resume; TurnOffRadio suppresses the pause click within one
    /// second of it.
    /// </summary>
    float lastTimeItWasTurnedOn;
    /// <summary>
    /// Released right after it starts, so FMOD destroys the instance once it stops. Result codes of
    /// later calls on it are discarded with _.
    /// </summary>
    EventInstance radioInstance;
    /// <summary>
    /// Set through CinematicPlayer's event, and single-use: the next state change clears it whether
    /// or not it was consumed.
    /// </summary>
    bool shouldSkipNextCinematicPause;
    /// <summary>
    /// False until StartRadio runs; PlayPauseRadio does nothing while it is false.
    /// </summary>
    bool hasStarted;
    bool isPaused;
    /// <summary>
    /// Marks that a non-Realtime game state paused the radio, so that returning to Realtime resumes
    /// it. Pauses from dialogs or scene loads don't set it, so those are not undone here.
    /// </summary>
    bool wasGamePaused;

    /// <summary>
    /// Assigned in Awake; the most recently awakened player wins.
    /// </summary>
    public static RadioPlayer Instance;

    #region Monobehaviour
    /// <summary>
    /// Reads FMOD's paused flag and ignores the result code, unlike IsPlaying, which uses only the
    /// local flags.
    /// </summary>
    public bool IsPaused
    {
      get
      {
        _ = radioInstance.getPaused(out bool framePaused);
        return framePaused;
      }
    }

    void Awake()
    {
      // Runs before Instance is set and uses the active scene name; the language-change
      // subscription refreshes it later.
      SetSubtitleText();
      Instance = this;
      LocalizationManager.Instance.OnLanguageChange += SetSubtitleText;
      subtitlePlayer.SetEnabled(SettingsValues.GetShouldShowSubtitles());
      // A stored size of 1 passes true to SetSize; any other value passes false.
      subtitlePlayer.SetSize(SettingsValues.GetSubtitleSize() == 1);
      ShowSubtitles.ShowSubtitleEvent += subtitlePlayer.SetEnabled;
      SubtitleSize.SubtitleSizeSet += subtitlePlayer.SetSize;
      SubtitleSizePC.SubtitleSizeSet += subtitlePlayer.SetSize;
      LevelManager.OnGameStateChange += OnOnGameStateChange;
      LoadSceneArea.OnSceneLoad += OnSceneLoaded;
      CinematicPlayer.SkipNextRadioPause += ShouldSkippNextPause;
    }

    public void ShouldSkippNextPause()
    {
      shouldSkipNextCinematicPause = true;
    }

    void OnSceneLoaded(string _)
    {
      PlayPauseRadio(false);
    }

    void OnOnGameStateChange(GameState state)
    {
      UnityEngine.Debug.Log("RADIO STATE CHANGE " + state);
      // While playing, any state other than Realtime pauses the radio, except a Cinematic that
      // directly follows ShouldSkippNextPause. For example, Realtime to Cinematic with the flag
      // set keeps playing, while Realtime to Battle pauses it and sets wasGamePaused.
      if (IsPlaying)
      {
        bool skipCinematicPause = state == GameState.Cinematic && shouldSkipNextCinematicPause;
        if (!skipCinematicPause && state != GameState.Realtime)
        {
          wasGamePaused = true;
          PlayPauseRadio(false);
        }
      }
      else if (state == GameState.Realtime && !IsPlaying && wasGamePaused)
      {
        wasGamePaused = false;
        PlayPauseRadio(true);
        // Stamped after resuming so that a pause within the next second makes no click.
        lastTimeItWasTurnedOn = Time.realtimeSinceStartup;
      }
      shouldSkipNextCinematicPause = false;
    }

    public override void OnDestroy()
    {
      base.OnDestroy();
      radioInstance.stop(STOP_MODE.IMMEDIATE);
      LocalizationManager.Instance.OnLanguageChange -= SetSubtitleText;
      ShowSubtitles.ShowSubtitleEvent -= subtitlePlayer.SetEnabled;
      SubtitleSize.SubtitleSizeSet -= subtitlePlayer.SetSize;
      SubtitleSizePC.SubtitleSizeSet -= subtitlePlayer.SetSize;
      LevelManager.OnGameStateChange -= OnOnGameStateChange;
      LoadSceneArea.OnSceneLoad -= OnSceneLoaded;
      CinematicPlayer.SkipNextRadioPause -= ShouldSkippNextPause;
    }

    public void PlayRadioSegment(string segmentEvent, int dataTime)
    {
      // Replaces the stored handle; HandleSpecialEpisode stops the old instance before StartRadio
      // gets here. dataTime is a timeline position in milliseconds, so 90500 resumes at 90.5 s.
      radioInstance = RuntimeManager.CreateInstance(segmentEvent);
      radioInstance.setTimelinePosition(dataTime);
      radioInstance.start();
      radioInstance.release();
      // Subtitles are refreshed because the episode, and so its subtitle set, may have changed.
      SetSubtitleText();
    }

    void PlayCurrentLevelSong(int dataTime)
    {
      string currentLevelName = SceneManager.GetActiveScene().name;
      // Order decides ties: if both Chapter 12 quests are resolved, episode 15 wins over 14. After
      // that comes the table, then episode 10 as the fallback.
      if (IsSpecialEpisodeDigidopamine(currentLevelName))
      {
        PlayRadioSegment(RADIO_EPISODE_15, dataTime);
        return;
      }
      if (IsSpecialEpisodeGarbageIsland(currentLevelName))
      {
        PlayRadioSegment(RADIO_EPISODE_14, dataTime);
        return;
      }
      if (_RADIO_EPISODES.TryGetValue(currentLevelName, out string episode))
      {
        PlayRadioSegment(episode, dataTime);
        return;
      }
      // default
      PlayRadioSegment(RADIO_EPISODE_10, dataTime);
      return;
    }

    #endregion
    /// <summary>
    /// The authority of radio pausing and playing belongs to dialogues as of now.
    /// Attention: if it's queried for radio state from place to place,
    /// please, double check if the silence persists.
    /// </summary>
    public void PlayPauseRadio(bool play)
    {
      if (!hasStarted)
      {
        return;
      }
      // In Chapter_12 the episode may need changing after a quest update; in that case the radio
      // is restarted, and a pause request then pauses the new episode.
      if (HandleSpecialEpisode())
      {
        if (!play)
        {
          TurnOffRadio(false);
          isPaused = true;
        }
        return;
      }
      _ = radioInstance.getPaused(out bool paused);
      if (play)
      {
        _ = radioInstance.getPlaybackState(out PLAYBACK_STATE playbackState);
        // If it was paused (not played due to the special dialog code) then unpause
        if (paused)
        {
          radioInstance.setPaused(false);
          // The turn-on click follows 0.2 s later, and only if the radio is still meant to be
          // playing by then.
          _ = StartCoroutine(PlayTurnOnRadio());
        }
        // isPaused is cleared even if FMOD was not paused, and every play request resets the land
        // filter to 0.
        isPaused = false;
        SetRadioOnLand(false);
      }
      else
      {
        _ = radioInstance.getPlaybackState(out PLAYBACK_STATE playbackState);
        // If it is playing when we pause it, we turn it off.
        if (playbackState == PLAYBACK_STATE.PLAYING)
        {
          // TurnOffRadio(false) pauses rather than stops, so the timeline position survives for
          // the next resume.
          TurnOffRadio(false);
        }
        // Set even when nothing was playing, so IsPlaying reports false; wasGamePaused is
        // untouched, so a return to Realtime does not undo this pause.
        isPaused = true;
      }
    }

    IEnumerator PlayTurnOnRadio()
    {
      // WaitForSeconds uses scaled time, so while timeScale is 0 the click waits until time runs
      // again.
      yield return new WaitForSeconds(0.2f);
      if (IsPlaying)
      {
        _ = SoundManager.Play2DEvent(radioPlayRef);
      }
    }

    bool HandleSpecialEpisode()
    {
      // Identifies the current episode by its event path. Episode 12 switches to 15 or 14 once the
      // Chapter 12 quests resolve, and episode 14 switches only to 15. Example: Song 12 is playing
      // in Chapter_12 and FindVRSet fails, so it fades out and StartRadio begins Song 14 at time
      // 0.
      _ = radioInstance.getDescription(out var des);
      _ = des.getPath(out string path);
      if (path == RADIO_EPISODE_12)
      {
        string currentLevelName = SceneManager.GetActiveScene().name;
        if (IsSpecialEpisodeDigidopamine(currentLevelName))
        {
          // Clearing hasStarted sends StartRadio down the fresh-start path; otherwise it would
          // call PlayPauseRadio, which calls back into this method.
          hasStarted = false;
          TurnOffRadio(true);
          StartRadio();
          return true;
        }
        if (IsSpecialEpisodeGarbageIsland(currentLevelName))
        {
          hasStarted = false;
          TurnOffRadio(true);
          StartRadio();
          return true;
        }
      }
      else if (path == RADIO_EPISODE_14)
      {
        string currentLevelName = SceneManager.GetActiveScene().name;
        if (IsSpecialEpisodeDigidopamine(currentLevelName))
        {
          hasStarted = false;
          TurnOffRadio(true);
          StartRadio();
          return true;
        }
      }
      return false;
    }

    public void SetRadioOnLand(bool isOnLand)
    {
      var system = RuntimeManager.StudioSystem;
      // 1 when on land, 0 otherwise.
      _ = system.setParameterByName(RADIO_FILTER, isOnLand ? 1 : 0);
    }

    [UsedImplicitly]
    public void StartRadio()
    {
      // Fresh start from the beginning with the land filter off.
      StartRadio(0);
    }

    public void StartRadio(int dataTime = 0, bool isOnLand = false)
    {
      // If the radio was already started, this only counts as a resume request.
      if (hasStarted)
      {
        PlayPauseRadio(true);
        return;
      }
      // The land flag is honoured only when resuming from a saved position; a fresh start always
      // uses 0.
      if (dataTime > 0)
      {
        SetRadioOnLand(isOnLand);
      }
      else
      {
        SetRadioOnLand(false);
      }
      hasStarted = true;
      isPaused = false;
      PlayCurrentLevelSong(dataTime);
    }

    #region Saving
    public override string key => "RadioPlayer";

    public override string RecordData()
    {
      var d = new Data
      {
        hasStarted = hasStarted
      };
      // Saves FMOD's own paused flag rather than isPaused.
      _ = radioInstance.getPaused(out d.isPaused);
      _ = radioInstance.getTimelinePosition(out d.time);
      _ = RuntimeManager.StudioSystem.getParameterByName(RADIO_FILTER, out float filterParam);
      // Turns the float parameter back into a bool; anything above 0.5 counts as on land.
      d.IsOnLand = filterParam > 0.5f;
      return SaveSystem.Serialize(d);
    }

    public override void ApplyData(string s)
    {
      // If deserialization yields null, the radio is left untouched.
      var d = SaveSystem.Deserialize<Data>(s, null);
      if (d != null)
      {
        if (!d.hasStarted)
        {
          return;
        }
        StartRadio(d.time, d.IsOnLand);
        // StartRadio begins playing, so a saved pause is applied straight to the instance
        // afterwards, without the pause click.
        if (d.isPaused)
        {
          radioInstance.setPaused(true);
          isPaused = true;
        }
      }
    }

    [System.Serializable]
    public class Data
    {
      // Do NOT rename these fields -- it's used by serializer
      public bool hasStarted;
      public bool isPaused;
      public int time;
      public bool IsOnLand;
    }
    #endregion
    /// <summary>
    /// With noOffClick the instance fades out and, being released, is gone. Otherwise it is only
    /// paused so it can resume, and the pause sound plays unless the radio was auto-resumed within
    /// the last second.
    /// </summary>
    public void TurnOffRadio(bool noOffClick = false)
    {
      if (noOffClick)
      {
        radioInstance.stop(STOP_MODE.ALLOWFADEOUT);
        return;
      }
      _ = radioInstance.setPaused(true);
      if (Time.realtimeSinceStartup - lastTimeItWasTurnedOn > 1f)
      {
        _ = SoundManager.Play2DEvent(radioPauseRef);
      }
    }

    public void SetProximityVolume(float volume)
    {
      // The floor of 0.3 keeps the radio at least at 30% volume however far away the listener is.
      _ = radioInstance.setVolume(Mathf.Clamp(volume, 0.3f, 1));
    }

    void SetSubtitleText()
    {
      string currentLevelName = SceneManager.GetActiveScene().name;
      // The Chapter 12 overrides follow the same order as PlayCurrentLevelSong. For scenes outside
      // the map the result is null and the subtitles are left as they were.
      var localization = GerRadioLocalization(currentLevelName);
      if (IsSpecialEpisodeDigidopamine(currentLevelName))
      {
        localization = radioEpisode15Subtitles;
      }
      else if (IsSpecialEpisodeGarbageIsland(currentLevelName))
      {
        localization = radioEpisode14Subtitles;
      }
      if (localization != null)
      {
        subtitlePlayer.Initialize(this);
        // Uses the language file whose languageID matches the current language.
        subtitlePlayer.SetSubtitleSource(localization.languageList.Find(l => l.languageID == LocalizationManager.Instance.currentLanguage).languageFile);
      }
    }

    bool IsSpecialEpisodeDigidopamine(string levelName)
    {
      return levelName == SPECIAL_EPISODE_LEVEL
      && QuestLog.GetQuestState("Chapter_12/GoToDigidopamine") == QuestState.Success;
    }

    bool IsSpecialEpisodeGarbageIsland(string levelName)
    {
      if (levelName == SPECIAL_EPISODE_LEVEL)
      {
        var result = QuestLog.GetQuestState("Chapter_12/FindVRSet");
        // FindVRSet counts once it is resolved either way, success or failure.
        return result == QuestState.Success || result == QuestState.Failure;
      }
      return false;
    }

    public float PlayingTime
    {
      get
      {
        _ = radioInstance.getTimelinePosition(out int position);
        // Milliseconds to seconds; 90500 gives 90.5.
        return position / 1000f;
      }
    }

    /// <summary>
    /// Based only on local flags, so it can differ from FMOD's state, which IsPaused reports.
    /// </summary>
    public bool IsPlaying => hasStarted && !isPaused;

    LocalizationSettings GerRadioLocalization(string levelName)
    {
      // Covers episodes 1 to 12 only; any other scene gives null.
      return levelName switch
      {
        "Chapter_01_SunriseOverTheWasteland" => radioEpisode1Subtitles,
        "Chapter_02_BrutalistPlayground" => radioEpisode2Subtitles,
        "Chapter_03_RatKebabContinued" => radioEpisode3Subtitles,
        "Chapter_04_AcrossTheTracks" => radioEpisode4Subtitles,
        "Chapter_05_AlphavillePetroleum" => radioEpisode5Subtitles,
        "Chapter_06_Hightower" => radioEpisode6Subtitles,
        "Chapter_07_ChakraIsland" => radioEpisode7Subtitles,
        "Chapter_08_ShareTheSpoils" => radioEpisode8Subtitles,
        "Chapter_09_HumboldtBotanicalGardens" => radioEpisode9Subtitles,
        "Chapter_10_ThePeggyUtopianMuseum" => radioEpisode10Subtitles,
        "Chapter_11_StLukesHospital" => radioEpisode11Subtitles,
        SPECIAL_EPISODE_LEVEL => radioEpisode12Subtitles,
        _ => null,
      };
    }
  }
}
