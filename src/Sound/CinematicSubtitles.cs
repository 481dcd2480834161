/*
 * Acts as the IPlayerSubtitle time source for a SubtitlePlayer during a cinematic. On enable it
 * applies the subtitle settings, marks itself playing, registers itself with the player and gives
 * it the subtitle file for the current language. The player can then read PlayingTime and
 * IsPlaying.
 */
using VeldeFen.Highwater.UI.Settings;
using VeldeFen.Library.Localization;
using VeldeFen.Library.Subtitles;
using UnityEngine;
using UnityEngine.Serialization;

namespace VeldeFen.Highwater.Sound
{
    public class CinematicSubtitles : MonoBehaviour, IPlayerSubtitle
    {
        [SerializeField]
        private LocalizationSettings subtitleText;
        
        [SerializeField]
        private SubtitlePlayer subtitlePlayer;

        private float playingTime;
        private bool isPlaying;
        
        private void OnEnable()
        {
            subtitlePlayer.SetEnabled(SettingsValues.GetShouldShowSubtitles());
            subtitlePlayer.SetSize(SettingsValues.GetSubtitleSize() == 1);
            
            isPlaying = true;
            
            subtitlePlayer.Initialize(this);
            // Needs a languageList entry whose languageID equals the current language, because
            // Find returns null when no entry matches.
            subtitlePlayer.SetSubtitleSource(subtitleText.languageList.Find(l =>
                l.languageID == LocalizationManager.Instance.currentLanguage).languageFile);
        }
        
        private void OnDisable()
        {
            isPlaying = false;
        }
        
        private void Update()
        {
            // Grows only while the component is enabled and is never reset, so after a re-enable
            // the count continues from its previous value.
            playingTime += Time.deltaTime;
        }

        public float PlayingTime => playingTime;
        public bool IsPlaying => isPlaying;
    }
}
