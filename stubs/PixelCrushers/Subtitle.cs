// Stand-in for Pixel Crushers Dialogue System: Subtitle, CharacterInfo, Response, FormattedText (with [var=], [lua()] and [em#] markup).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class CharacterInfo
    {
        public int id;
        public string nameInDatabase;
        public string Name;
        public bool isNPC;
        public Transform transform;
        public Sprite portrait;
    }

    public class Subtitle
    {
        public CharacterInfo speakerInfo;
        public CharacterInfo listenerInfo;
        public FormattedText formattedText;
        public string sequence;
        public DialogueEntry dialogueEntry;

        public Sprite GetSpeakerPortrait()
        {
            return speakerInfo?.portrait;
        }
    }

    public class Response
    {
        public FormattedText formattedText;
        public DialogueEntry destinationEntry;

        public Response(FormattedText formattedText, DialogueEntry destinationEntry)
        {
            this.formattedText = formattedText;
            this.destinationEntry = destinationEntry;
        }
    }

    [System.Serializable]
    public class Emphasis
    {
        public Color color;
    }

    public class FormattedText
    {
        public string text = string.Empty;
        public Emphasis[] emphases = new Emphasis[0];

        /// <summary>
        /// Only [var=], [lua()] and [em1] to [em4] are handled. Other Dialogue System markup, such
        /// as [pic=] or [f], is left in the text unchanged.
        /// </summary>
        public static FormattedText Parse(string rawText)
        {
            var text = Regex.Replace(rawText ?? string.Empty, @"\[var=([^\]]+)\]", m => DialogueLua.GetVariable(m.Groups[1].Value).asString);
            text = Regex.Replace(text, @"\[lua\((.*?)\)\]", m => Lua.Run("return " + m.Groups[1].Value).asString);
            var settings = DialogueManager.databaseManager.DefaultDatabase.emphasisSettings;
            var emphases = new List<Emphasis>();
            text = Regex.Replace(text, @"\[em([1-4])\](.*?)\[/em\1\]", m =>
            {
                var emphasis = settings[int.Parse(m.Groups[1].Value) - 1];
                emphases.Add(emphasis);
                return "<color=#" + Hex(emphasis.color.r) + Hex(emphasis.color.g) + Hex(emphasis.color.b) + ">" + m.Groups[2].Value + "</color>";
            }, RegexOptions.Singleline);
            return new FormattedText { text = text, emphases = emphases.ToArray() };
        }

        private static string Hex(float channel)
        {
            return ((int)Mathf.Round(Mathf.Clamp01(channel) * 255)).ToString("X2");
        }
    }
}
