/*
 * Parses a subtitle TextAsset into (start, end, text) entries. Each frame it shows the entry
 * covering the source's playing time, or nothing while the source isn't playing. Nothing shows
 * until Initialize supplies a source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

namespace VeldeFen.Library.Subtitles
{
    /// <summary>
    /// Shows the subtitle line belonging to the source's playing time. A subtitle file holds blocks
    /// separated by empty lines: an optional number, a "start --> end" line (times as
    /// [hh:]mm:ss,fff or seconds) and the text lines.
    /// </summary>
    public class SubtitlePlayer : MonoBehaviour
    {
        [SerializeField] private TMP_Text text;
        [SerializeField] private float normalFontSize = 36;
        [SerializeField] private float largeFontSize = 48;

        private readonly List<(float start, float end, string line)> lines = new List<(float, float, string)>();
        private IPlayerSubtitle source;

        public void Initialize(IPlayerSubtitle player)
        {
            source = player;
        }

        public void SetSubtitleSource(TextAsset file)
        {
            lines.Clear();
            // Removing carriage returns lets blocks split on blank lines whatever the line
            // endings. Lines before the "-->" line, such as the number, are dropped.
            foreach (var block in file.text.Replace("\r", "").Split("\n\n"))
            {
                var rows = block.Trim('\n').Split('\n');
                int timing = Array.FindIndex(rows, r => r.Contains("-->"));
                if (timing < 0)
                {
                    continue;
                }

                var times = rows[timing].Split("-->");
                lines.Add((ParseTime(times[0]), ParseTime(times[1]), string.Join("\n", rows.Skip(timing + 1))));
            }
        }

        public void SetEnabled(bool enabled)
        {
            text.enabled = enabled;
        }

        public void SetSize(bool large)
        {
            text.fontSize = large ? largeFontSize : normalFontSize;
        }

        private void Update()
        {
            if (source == null)
            {
                return;
            }

            var time = source.PlayingTime;
            // When entries overlap, the first one parsed wins. A time that no entry covers gives a
            // default tuple, whose null line shows as empty.
            text.text = source.IsPlaying ? lines.Find(l => time >= l.start && time < l.end).line ?? "" : "";
        }

        private static float ParseTime(string time)
        {
            float seconds = 0;
            foreach (var part in time.Trim().Replace(',', '.').Split(':'))
            {
                // Each part multiplies the earlier total by 60, so "01:02:03,5" gives
                // (1·60+2)·60+3.5 = 3723.5 seconds.
                seconds = seconds * 60 + float.Parse(part, CultureInfo.InvariantCulture);
            }

            return seconds;
        }
    }
}
