/*
 * Saves whether a cinematic is still owed and replays it when save data is applied.
 * SetShouldPlayCinematic raises the flag and CinematicFinished clears it. RecordData stores the
 * flag as JSON for the Saver base. ApplyData starts the assigned CinematicPlayer when the restored
 * flag is true.
 */
using System;
using VeldeFen.Highwater.Cinematics;
using PixelCrushers;
using UnityEngine;

namespace VeldeFen.Highwater.Game
{
    public class AfterBattleCollectableSaver : Saver
    {
        [SerializeField] private CinematicPlayer cinematicPlayer;
        private bool shouldPlayCinematic;

        public void SetShouldPlayCinematic()
        {
            shouldPlayCinematic = true;
        }

        public void CinematicFinished()
        {
            shouldPlayCinematic = false;
        }

        public override string RecordData()
        {
            var data = new Data {shouldPlayCinematic = shouldPlayCinematic};
            return JsonUtility.ToJson(data);
        }

        public override void ApplyData(string s)
        {
            var data = JsonUtility.FromJson<Data>(s);
            // The property pattern is false when data is null, so a null result plays nothing
            // instead of throwing.
            if (data is {shouldPlayCinematic: true}) cinematicPlayer.Play();
        }

        [Serializable] public class Data
        {
            public bool shouldPlayCinematic;
        }
    }
}
