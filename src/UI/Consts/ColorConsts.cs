/*
 * Shared UI colour constants, built from 0 to 255 channel values divided by 255.
 */
using UnityEngine;

namespace VeldeFen.Highwater.UI.Consts
{
    public class ColorConsts
    {
        // #F9C710 bright yellow
        public static readonly Color SelectedYellow = new Color(249f / 255f, 199f / 255f, 16f / 255f);
    }
}
