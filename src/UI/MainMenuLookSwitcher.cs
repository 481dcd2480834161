/*
 * Applies a per-story main menu look: SwitchLook sets the global RenderSettings skybox, sun, flat
 * ambient light, fog and subtractive shadow colour, then activates the chosen story's
 * SwitchingObjects and deactivates those of the other two looks. Each look's assets come from a
 * serialized MainMenuLookInfo, while ambient colours and fog parameters are fixed in code. A
 * StoryType without a case changes nothing.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.SaversSystem;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace VeldeFen.Highwater.UI
{
    public class MainMenuLookSwitcher : MonoBehaviour
    {
        [SerializeField] private MainMenuLookInfo defaultMenuLookInfo;
        [SerializeField] private MainMenuLookInfo arkMenuLookInfo;
        [SerializeField] private MainMenuLookInfo aftermathMenuLookInfo;

        /// <summary>
        /// RenderSettings apply to the whole active scene, so the last look applied stays until
        /// SwitchLook is called again.
        /// </summary>
        public void SwitchLook(StoryType storyType)
        {
            switch (storyType)
            {
                case StoryType.Main:
                    RenderSettings.skybox = defaultMenuLookInfo.Skybox;
                    RenderSettings.sun = defaultMenuLookInfo.SunSource;
                    RenderSettings.ambientMode = AmbientMode.Flat;
                    RenderSettings.ambientLight = new Color(0.7f, 1f, 0.2f);
                    // Main uses exponential-squared fog, which reads only the density; start and
                    // end distances set by the other looks are left as they were.
                    RenderSettings.fogMode = FogMode.ExponentialSquared;
                    RenderSettings.fogDensity = 0.003f;
                    RenderSettings.fogColor = defaultMenuLookInfo.FogColor;
                    RenderSettings.subtractiveShadowColor = defaultMenuLookInfo.RealtimeShadowColor;

                    // Every object in each list is switched in turn, so an object listed under two
                    // looks ends in the state set by the later call.
                    defaultMenuLookInfo.SwitchingObjects.ForEach(obj => obj.SetActive(true));
                    arkMenuLookInfo.SwitchingObjects.ForEach(obj => obj.SetActive(false));
                    aftermathMenuLookInfo.SwitchingObjects.ForEach(obj => obj.SetActive(false));
                    break;
                case StoryType.Ark:
                    RenderSettings.skybox = arkMenuLookInfo.Skybox;
                    RenderSettings.sun = arkMenuLookInfo.SunSource;
                    RenderSettings.ambientMode = AmbientMode.Flat;
                    RenderSettings.ambientLight = new Color(1f, 0.819034576f, 0.673584938f);
                    // Linear fog is fully applied at fogEndDistance, 86.74 here and 180 for
                    // Aftermath.
                    RenderSettings.fogMode = FogMode.Linear;
                    RenderSettings.fogStartDistance = 0;
                    RenderSettings.fogEndDistance = 86.74f;
                    RenderSettings.fogColor = arkMenuLookInfo.FogColor;
                    RenderSettings.subtractiveShadowColor = arkMenuLookInfo.RealtimeShadowColor;

                    defaultMenuLookInfo.SwitchingObjects.ForEach(obj => obj.SetActive(false));
                    arkMenuLookInfo.SwitchingObjects.ForEach(obj => obj.SetActive(true));
                    aftermathMenuLookInfo.SwitchingObjects.ForEach(obj => obj.SetActive(false));
                    break;
                case StoryType.Aftermath:
                    RenderSettings.skybox = aftermathMenuLookInfo.Skybox;
                    // Aftermath takes its skybox and shadow colour from its own look info but
                    // reuses the default look's sun and fog colour.
                    RenderSettings.sun = defaultMenuLookInfo.SunSource;
                    RenderSettings.ambientMode = AmbientMode.Flat;
                    RenderSettings.ambientLight = new Color(1.3f, 1.3f, 1.3f, 0.8f);
                    RenderSettings.fogMode = FogMode.Linear;
                    RenderSettings.fogStartDistance = 0f;
                    RenderSettings.fogEndDistance = 180f;
                    RenderSettings.fogColor = defaultMenuLookInfo.FogColor;
                    RenderSettings.subtractiveShadowColor = aftermathMenuLookInfo.RealtimeShadowColor;

                    defaultMenuLookInfo.SwitchingObjects.ForEach(obj => obj.SetActive(false));
                    arkMenuLookInfo.SwitchingObjects.ForEach(obj => obj.SetActive(false));
                    aftermathMenuLookInfo.SwitchingObjects.ForEach(obj => obj.SetActive(true));
                    break;
            }
        }
    }

    /// <summary>
    /// Inspector-filled data for one menu look, exposed through read-only properties that
    /// MainMenuLookSwitcher reads.
    /// </summary>
    [Serializable]
    public class MainMenuLookInfo
    {
        [FormerlySerializedAs("_switchingObjects"), Tooltip("Object to be turned of or on depending on story state")]
        [SerializeField] private List<GameObject> switchingObjects;
        [SerializeField] private Material skybox;
        [SerializeField] private Light sunSource;
        [SerializeField] private Color realtimeShadowColor;
        [SerializeField] private Color fogColor;

        public List<GameObject> SwitchingObjects
        {
            get => switchingObjects;
        
        }

        public Material Skybox
        {
            get => skybox;
        }

        public Light SunSource
        {
            get => sunSource;
        }

        public Color RealtimeShadowColor
        {
            get => realtimeShadowColor;
        }

        public Color FogColor
        {
            get => fogColor;
        }
    }
}
