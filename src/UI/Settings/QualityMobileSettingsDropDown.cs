/*
 * Quality dropdown variant that offers three levels instead of four. Its Awake skips the base
 * setup and immediately hides the object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class QualityMobileSettingsDropDown : QualitySettingsDropDown
    {
        private readonly List<string> qualityLevels = new List<string>
        {
            "low",
            "medium",
            "high"
        };

        protected override void Awake()
        {
            // base.Awake is not called, so the options are not built and no language handler is
            // registered.
            gameObject.SetActive(false);
        }

        protected override List<string> GetQualityLevels()
        {
            return qualityLevels;
        }
    }
}
