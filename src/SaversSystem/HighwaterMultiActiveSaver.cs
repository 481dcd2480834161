/*
 * Adds an immediate restore of stored state during Awake to the wrapped multi-active saver.
 */
using PixelCrushers;

namespace VeldeFen.Highwater.SaversSystem
{
    public class HighwaterMultiActiveSaver : PixelCrushers.Wrappers.MultiActiveSaver
    {
        public override void Awake()
        {
            base.Awake();
            ApplyData(SaveSystem.currentSavedGameData.GetData(key));
        }
    }
}
