using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Library.Utils
{
    /// <summary>
    /// Lists to and from JSON through JsonUtility, which only takes objects: the list is kept as
    /// {"Items":[...]}.
    /// </summary>
    public static class JsonHelper
    {
        [Serializable]
        private class Wrapper<T>
        {
            public List<T> Items;
        }

        /// <summary>
        /// Returns null for an empty string.
        /// </summary>
        public static List<T> FromJson<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<Wrapper<T>>(json)?.Items;
        }

        public static string ToJson<T>(List<T> list)
        {
            return JsonUtility.ToJson(new Wrapper<T> { Items = list });
        }
    }
}
