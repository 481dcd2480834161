/*
 * Renders the main camera offscreen, saves the image as a JPG under the persistent data path and
 * returns that path, or an empty string when there is no main camera.
 */
using System.IO;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Utils
{

    public class HiResScreenShots : MonoBehaviour
    {
        /// <summary>
        /// Takes a HiRes screenshot and save it to a JPG file.
        /// </summary>
        public static string TakeHiResShot(string name)
        {
            Camera cam = Camera.main;
            int resHeight = Screen.height;
            // Width is forced to 4:3 from the height using integer math, for example 1080 high
            // gives 1440 wide, whatever the screen's aspect.
            int resWidth = Screen.height * 4 / 3;


            RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
            if (cam != null)
            {
                cam.targetTexture = rt;
                Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);

                cam.Render();

                // ReadPixels copies from the active render texture, so it must be set before the
                // read.
                RenderTexture.active = rt;


                screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                cam.targetTexture = null;
                RenderTexture.active = null;
                Destroy(rt);
                byte[] bytes = screenShot.EncodeToJPG();
                string path = Application.persistentDataPath + "/" + name + ".jpg";
                File.WriteAllBytes(path, bytes);
                return path;
            }

            return "";
        }
    }
}
