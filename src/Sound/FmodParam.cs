/*
 * Holds an FMOD parameter name together with the float value it should be set to.
 */
using UnityEngine;

namespace VeldeFen.Highwater.Sound
{
    public class FmodParam
    {
        public string paramName;
        public float paramValue;

        public FmodParam(string paramName, float paramValue)
        {
            this.paramName = paramName;
            this.paramValue = paramValue;
        }
    }
}
