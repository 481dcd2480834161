/*
 * Checks that a level's radio plays an episode with subtitles, pauses when the boat docks, and
 * resumes from the same point after a save is loaded. Episode patches each built level with a
 * one-language subtitle file and the dock's pause flag. Subtitle reads back the text the radio's
 * subtitle player shows.
 */
using TMPro;
using UnityEngine;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Sound.Radio;
using VeldeFen.Library.Localization;
using Xunit;

namespace VeldeFen.Highwater.Tests.Exploration
{
    public class RadioJobsTests : EngineTest
    {
        /// <summary>
        /// Two cues; the second runs from 1 to 3 seconds, so a pause taken between 2 and 2.5
        /// seconds falls inside it.
        /// </summary>
        private const string Srt = "1\n00:00:00,000 --> 00:00:01,000\nThis is Highwater radio\n\n2\n00:00:01,000 --> 00:00:03,000\nMorning, wasteland\n";

        private static string Subtitle(RadioPlayer radio) => ((TMP_Text)radio.Get("subtitlePlayer").Get("text")).text;

        private static void Episode(Level l)
        {
            var subtitles = ScriptableObject.CreateInstance<LocalizationSettings>();
            // Keyed to the current language so that this file is the one the radio uses.
            subtitles.languageList.Add(new Language { languageID = LocalizationManager.Instance.currentLanguage, languageFile = new TextAsset(Srt) });
            l.Radio.Set("radioEpisode1Subtitles", subtitles);
            l.Dock.Set("shouldPauseRadio", true);
        }

        [Fact]
        public void Job19_Radio_PlaysWithSubtitlesPausesAshoreAndKeepsItsProgress()
        {
            NewGame();
            var level = Level.Load(extra: Episode);
            EngineLoop.Run(120);

            Assert.True(level.Radio.IsPlaying);
            Assert.Equal("Morning, wasteland", Subtitle(level.Radio));

            level.DockBoat();
            float pausedAt = level.Radio.PlayingTime;
            EngineLoop.Run(60);

            Assert.False(level.Radio.IsPlaying);
            Assert.Equal("", Subtitle(level.Radio));
            // The frozen time must match exactly while docked, not just stay close.
            Assert.Equal(pausedAt, level.Radio.PlayingTime);
            Assert.InRange(pausedAt, 2f, 2.5f);

            Level loaded = null;
            // The loaded Chapter1 level is rebuilt with the same Episode patch, so the loaded
            // radio has its subtitles and pause flag again.
            Register(Chapter1, () => loaded = Level.Build(Episode));
            SaveSystemValues.LoadGame();
            EngineLoop.Run(30);

            Assert.True(loaded.Radio.IsPaused);
            // After loading, the time is compared to one decimal place only.
            Assert.Equal(pausedAt, loaded.Radio.PlayingTime, 1);
        }
    }
}
