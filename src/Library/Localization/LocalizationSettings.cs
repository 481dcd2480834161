using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Library.Localization
{
    /// <summary>
    /// The languages offered, in the order menus list them.
    /// </summary>
    public class LocalizationSettings : ScriptableObject
    {
        public List<Language> languageList = new List<Language>();
    }
}
