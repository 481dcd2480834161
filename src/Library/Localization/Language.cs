using System;
using UnityEngine;

namespace VeldeFen.Library.Localization
{
    /// <summary>
    /// One language and the text file that holds its strings.
    /// </summary>
    [Serializable]
    public class Language
    {
        public SystemLanguage languageID;
        public TextAsset languageFile;
    }
}
