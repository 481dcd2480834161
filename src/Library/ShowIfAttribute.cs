using System;
using UnityEngine;

namespace VeldeFen.Library
{
    /// <summary>
    /// Shows the field in the inspector only while the named member holds the given value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ShowIfAttribute : PropertyAttribute
    {
        public readonly string memberName;
        public readonly object value;

        public ShowIfAttribute(string memberName, object value)
        {
            this.memberName = memberName;
            this.value = value;
        }
    }
}
