using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Utils
{
    public class InvertedUIMask : Image
    {
        private Material invertedMaterial;
        private Material invertedFrom;

        /// <summary>
        /// A copy of the base material with the stencil test set to NotEqual, so it draws only
        /// outside the region other masks marked. The copy is kept and reused until the base
        /// material changes, when it is replaced.
        /// </summary>
        public override Material materialForRendering
        {
            get
            {
                Material baseMaterial = base.materialForRendering;
                if (invertedMaterial == null || invertedFrom != baseMaterial)
                {
                    if (invertedMaterial != null)
                        Destroy(invertedMaterial);
                    invertedFrom = baseMaterial;
                    invertedMaterial = new Material(baseMaterial);
                    invertedMaterial.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
                }
                return invertedMaterial;
            }
        }
    }
}
