using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Utils
{
    public class InvertedUIMask : Image
    {
        /// <summary>
        /// Each access builds a new material copy with the stencil test set to NotEqual, so it
        /// draws only outside the region other masks marked.
        /// </summary>
        public override Material materialForRendering
        {
            get
            {
                Material material = new Material(base.materialForRendering);
                material.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
                return material;
            }
        }
    }
}
