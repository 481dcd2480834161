/*
 * Fades a character's skinned meshes out by switching each renderer to the battle shader variant
 * and driving its alpha property down over time in a coroutine. RestoreCharacter switches the
 * shader back. Renderers are gathered once, at construction.
 */
using UnityEngine;
using System.Collections;

namespace VeldeFen.Highwater.Graphics
{
    public class CharacterFadeOut
    {
        private static readonly int _SURFACE_TYPE = Shader.PropertyToID("_Surface");
        private static readonly int _DEPTH_WRITE = Shader.PropertyToID("_ZWrite");
        private static readonly int _CHARACTER_ALPHA = Shader.PropertyToID("_CharacterAlpha");
        private SkinnedMeshRenderer[] renderers;

        public CharacterFadeOut(GameObject characterObject)
        {
            // Collected once here, so renderers added to the character later are not faded.
            renderers = characterObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        }

        public IEnumerator FadeOut(System.Action onFinish)
        {
            float animTime = 0.6f;
            float t = 0;

            foreach (var renderer in renderers)
            {
                renderer.material.shader = Shader.Find("Shader Graphs/CharacterToonShaderBattle");
            }

            while (t < animTime)
            {
                // Alpha runs from 1 toward 0 over 0.6 seconds, so t = 0.3 gives 0.5. The loop
                // exits once t reaches 0.6, and then onFinish runs.
                float alpha = Mathf.Lerp(1, 0, t / animTime);

                foreach (var renderer in renderers)
                {
                    renderer.material.SetFloat(_CHARACTER_ALPHA, alpha);
                }

                yield return new WaitForEndOfFrame();
         
                t += Time.deltaTime;
            }
            onFinish?.Invoke();
        }

        public void RestoreCharacter()
        {
            foreach (var renderer in renderers)
            {
                renderer.material.shader = Shader.Find("Shader Graphs/CharacterToonShader");
            }
        }
    }
}
