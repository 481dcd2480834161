using UnityEngine;

namespace VeldeFen.Library.Localization
{
    /// <summary>
    /// Marks a string field whose value is a localization key.
    /// </summary>
    public class LocalizedTextAttribute : PropertyAttribute
    {
    }
}
