/*
 * None is explicitly -1, so Select becomes 0 and Activate becomes 1.
 */
namespace VeldeFen.Highwater.UI
{
    public enum ActionSelectionState
    {
        None = -1,
        Select,
        Activate
    }
}
