/*
 * Shows a dialogue subtitle as a speech bubble. When the panel opens from an uninitialized or
 * closed state, or after the base closing routine, SetupPositioner turns marker strings in the
 * subtitle's sequence into a BubbleInfo for an optional DialogueBubblePositioner and plays a sound
 * chosen by the text's punctuation. Body text and speaker names go through ThaiFontAdjuster when
 * the language is Thai.
 */
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.UI.Settings;
using VeldeFen.Library.Localization;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.Wrappers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VeldeFen.Highwater.UI.Dialog
{
    public class Bubble : StandardUISubtitlePanel
    {
        /// <summary>
        /// Markers matched as substrings of the subtitle's sequence text.
        /// </summary>
        private const string SEQUENCE_PARAM_DOWN = "Down()";
        private const string SEQUENCE_PARAM_LEFT = "Left()";
        private const string SEQUENCE_PARAM_RIGHT = "Right()";
        private const string SEQUENCE_PARAM_LARGE_MOVEMENT = "LargeMovement()";
        private const string SEQUENCE_PARAM_THOUGHT_BUBBLE = "IsThoughtBubble()";

         private DialogueBubblePositioner dialogueBubblePositioner;
        private bool hasDialogPositioner;
        /// <summary>
        /// Compared by reference, so setup and sound repeat for a new Subtitle object even when its
        /// content is equal.
        /// </summary>
        private Subtitle lastSubtitle;

        protected override void Awake()
        {
            base.Awake();
            hasDialogPositioner = TryGetComponent(out dialogueBubblePositioner);
        }

        public override void ShowSubtitle(Subtitle subtitle)
        {
            // Positions before the base call only for an uninitialized or closed panel.
            switch (panelState)
            {
                case PanelState.Uninitialized:
                case PanelState.Closed:
                    SetupPositioner(subtitle);
                    break;
            }
            base.ShowSubtitle(subtitle);
        }

        protected override IEnumerator ShowSubtitleAfterClosing(Subtitle subtitle)
        {
            yield return base.ShowSubtitleAfterClosing(subtitle);
            SetupPositioner(subtitle);
        }

        private void SetupPositioner(Subtitle subtitle)
        {
            // Retries the lookup if Awake found none; without a positioner, no positioning or
            // sound happens.
            if (hasDialogPositioner || TryGetComponent(out dialogueBubblePositioner))
            {
                if (lastSubtitle != subtitle)
                {
                    hasDialogPositioner = true;
                    ICharacter currentCharacter = CharactersPool.GetCharacter(subtitle.speakerInfo.nameInDatabase);

                    // Flags are independent, case-sensitive substring checks: "Down(); Left()"
                    // sets bottom and left together, and Left and Right may both be set.
                    var isSpeakerOnTheBottom = subtitle.sequence.Contains(SEQUENCE_PARAM_DOWN);
                    var isSpeakerOnLeft = subtitle.sequence.Contains(SEQUENCE_PARAM_LEFT);
                    var isSpeakerOnRight = subtitle.sequence.Contains(SEQUENCE_PARAM_RIGHT);
                    var isLargeMovement = subtitle.sequence.Contains(SEQUENCE_PARAM_LARGE_MOVEMENT);
                    var isThoughtBubble = subtitle.sequence.Contains(SEQUENCE_PARAM_THOUGHT_BUBBLE);

                    var bubbleInfo = new BubbleInfo(currentCharacter, isThoughtBubble, isSpeakerOnTheBottom, isSpeakerOnLeft, isSpeakerOnRight, isLargeMovement);
                    dialogueBubblePositioner.PreparePositioner(bubbleInfo);

                    PlayBubbleSound(currentCharacter, subtitle);
                    // Recorded after positioning and sound, so a second call with this same
                    // subtitle does neither.
                    lastSubtitle = subtitle;

                }
            }
        }

        private static void PlayBubbleSound(IBubbleSound character, Subtitle subtitle)
        {
            // The question mark wins over the exclamation mark: "Really?!" plays the question
            // sound, and text with neither plays the statement sound.
            if (subtitle.dialogueEntry.DialogueText.Contains("?"))
            { SoundManager.Play2DEvent(character.GetQuestionSoundEvent()); return; }
            if (subtitle.dialogueEntry.DialogueText.Contains("!"))
            { SoundManager.Play2DEvent(character.GetExclamationSoundEvent()); return; }

            SoundManager.Play2DEvent(character.GetStatementSoundEvent());
        }

        protected override void SetFormattedText(UITextField textField, string previousText, FormattedText formattedText)
         {    
            // New text is appended to previousText before the Thai adjustment runs on the joined
            // string.
            var text = previousText + UITools.GetUIFormattedText(formattedText);
            if (LocalizationManager.Instance.currentLanguage == SystemLanguage.Thai)
            {
                text = ThaiFontAdjuster.Adjust(text);
            }
            textField.text = text;
            UITools.SendTextChangeMessage(textField);
            // Saved only on the first call, so an emphasis colour never becomes the original.
            if (!haveSavedOriginalColor)
            {
                originalColor = textField.color;
                haveSavedOriginalColor = true;
            }
            // Only the first emphasis colours the field: red then blue gives red, and a null or
            // empty array restores the saved colour.
            textField.color = (formattedText.emphases != null && formattedText.emphases.Length > 0) ? formattedText.emphases[0].color : originalColor;
        }

        public override void SetContent(Subtitle subtitle)
        {
            // A null subtitle leaves the panel's existing content untouched.
            if (subtitle == null) return;
            currentSubtitle = subtitle;
            lastActorID = subtitle.speakerInfo.id;
            CheckSubtitleAnimator(subtitle);
            // With onlyShowNPCPortraits set, only NPC speakers update the portrait and name.
            if (!onlyShowNPCPortraits ||subtitle.speakerInfo.isNPC)
            {
                if (portraitImage != null)
                {
                    var portrait = subtitle.GetSpeakerPortrait();
                    SetPortraitImage(portrait);
                }
                portraitActorName = subtitle.speakerInfo.nameInDatabase;
                // The name is rewritten, and a text-change message sent, only when the field
                // differs from the raw speaker name.
                if (portraitName.text != subtitle.speakerInfo.Name)
                {
                    var characterName = subtitle.speakerInfo.Name;
                    if (LocalizationManager.Instance.currentLanguage == SystemLanguage.Thai)
                    {
                        characterName = ThaiFontAdjuster.Adjust(characterName);
                    }
                    portraitName.text = characterName;
                    UITools.SendTextChangeMessage(portraitName);
                }
                }
            // With waitForOpen set, body text waits in a coroutine until the panel opens.
            if (waitForOpen && panelState != PanelState.Open)
            {
                StartCoroutine(SetSubtitleTextContentAfterOpen(subtitle));
            }
            else
            {
                SetSubtitleTextContent(subtitle);
            }

            frameLastSetContent = Time.frameCount;
        }
    }
}
