using UnityEngine;

namespace VeldeFen.Library
{
    /// <summary>
    /// Shows the field's value in the inspector without letting it be edited.
    /// </summary>
    public class ShowValueOnlyAttribute : PropertyAttribute
    {
    }
}
