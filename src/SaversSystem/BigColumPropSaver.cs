/*
 * Holds back saving a destroyed prop until a game result arrives. Destruction subscribes to the
 * result event, and only a win writes destroyed data to the save system, so a prop broken in a
 * lost fight is not stored as destroyed.
 */
using VeldeFen.Highwater.UI;
using PixelCrushers;

namespace VeldeFen.Highwater.SaversSystem
{
    public class BigColumPropSaver : PixelCrushers.Wrappers.DestructibleSaver
    {
        private bool isDestroyed;
        private bool ignoreOnDestroy;
        private DestructibleSaver.DestructibleData data = new DestructibleSaver.DestructibleData();

        public override void RecordDestruction()
        {
            // The isDestroyed guard keeps repeated calls from subscribing more than once.
            if (!isDestroyed) GameresultScreen.OnGameResult += OnGameResult;
            isDestroyed = true;
        }

        private void OnGameResult(bool isWin)
        {
            if (isWin)
            {
                if (!ignoreOnDestroy && SaveSystem.instance != null)
                {
                    data.destroyed = true;
                    SaveSystem.UpdateSaveData(this, SaveSystem.Serialize((object) data));
                }

                ignoreOnDestroy = false;
            }

            GameresultScreen.OnGameResult -= OnGameResult;
        }
    }
}
