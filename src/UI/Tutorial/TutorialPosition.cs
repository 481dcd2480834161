/*
 * Five screen placements for tutorial content, including a BottomLeftSpecial variant.
 */
namespace VeldeFen.Highwater.UI.Tutorial
{
    public enum TutorialPosition
    {
        TopLeft,
        BottomLeft,
        BottomRight,
        TopRight,
        BottomLeftSpecial
    }
}
