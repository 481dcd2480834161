/*
 * Tracks whether a level's start has been saved, and triggers saves. The flag travels through
 * RecordData and ApplyData. SaveGameAfterCinematic sets the flag and saves after a short delay,
 * and SaveOnGameFinished copies the last chapter's slot into slot 0.
 */
using System.Collections;
using VeldeFen.Highwater.UI;
using JetBrains.Annotations;
using PixelCrushers;
using UnityEngine;

namespace VeldeFen.Highwater.SaversSystem
{
    
    public class LevelSaver : Saver
    {
        [System.Serializable]
        public class Data
        {
            public bool hasSaved;
        }

        private bool hasSaved;
        public bool HasFinishedLevelStart 
        { 
            get => hasSaved; 
            set => hasSaved = value; 
        }

        public void SaveGameAfterCinematic()
        {
            StartCoroutine(DelaySaved());
        }

        private IEnumerator DelaySaved()
        {
            // Waits for three frame ends before saving. The flag is set first, so the recorded
            // data already holds true.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            hasSaved = true;
            SaveSystemValues.SaveGame();
        }

        public void JustSaveGame()
        {
            // Like the delayed path, this writes only when SaveSystemValues allows saving.
            SaveSystemValues.SaveGame();
        }
        
        public override string RecordData()
        {
            return SaveSystem.Serialize(new Data 
            { 
                hasSaved = hasSaved
            });
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<Data>(s, null);

            if (data == null) return;

            hasSaved = data.hasSaved;
        }
        
        [UsedImplicitly]
        public void SaveOnGameFinished()
        {
            // Does nothing when the last chapter's slot holds no save; otherwise that stored data
            // is copied unchanged into slot 0.
            if (SaveSystem.HasSavedGameInSlot(ChaptersMenu.GetLastLevelChapter()))
            {
                var data = SaveSystem.storer.RetrieveSavedGameData(ChaptersMenu.GetLastLevelChapter());
                SaveSystem.storer.StoreSavedGameData(0, data);
                SavingIndicator.ShowSaveIndicator();
            }
            
            
            
        }
    }
}
