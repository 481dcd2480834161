// Stand-in for ThaiFontAdjuster (a public Unity library, not the game's): Thai marks swapped for the private-use glyphs of fonts without mark positioning.
using System.Text;

/// <summary>
/// Places Thai marks for fonts without mark positioning: it swaps tone marks and upper vowels
/// for the lowered or left-shifted glyphs such fonts keep in the private use area (U+F700-U+F71A).
/// </summary>
public static class ThaiFontAdjuster
{
    private const string UPPER_VOWELS = "\u0E31\u0E34\u0E35\u0E36\u0E37\u0E47\u0E4D";
    private const string UPPER_VOWELS_LEFT = "\uF710\uF701\uF702\uF703\uF704\uF712\uF711";
    private const string TALL_CONSONANTS = "\u0E1B\u0E1D\u0E1F\u0E2C";

    public static string Adjust(string text)
    {
        var result = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            var c = text[i];
            int b = i - 1;
            if (b >= 0 && text[b] >= '\u0E38' && text[b] <= '\u0E3A')
            {
                b--;
            }

            bool afterUpperVowel = b >= 0 && UPPER_VOWELS.IndexOf(text[b]) >= 0;
            var baseChar = afterUpperVowel ? (b > 0 ? text[b - 1] : ' ') : (b >= 0 ? text[b] : ' ');
            bool tall = TALL_CONSONANTS.IndexOf(baseChar) >= 0;
            bool onConsonant = baseChar >= '\u0E01' && baseChar <= '\u0E2E';
            int upper = UPPER_VOWELS.IndexOf(c);

            if (c >= '\u0E48' && c <= '\u0E4C' && onConsonant)
            {
                int mark = c - '\u0E48';
                if (afterUpperVowel)
                {
                    c = tall ? (char)(0xF713 + mark) : c;
                }
                else
                {
                    c = (char)((tall ? 0xF705 : 0xF70A) + mark);
                }
            }
            else if (upper >= 0 && i > 0 && TALL_CONSONANTS.IndexOf(text[i - 1]) >= 0)
            {
                c = UPPER_VOWELS_LEFT[upper];
            }

            result.Append(c);
        }

        return result.ToString();
    }
}
