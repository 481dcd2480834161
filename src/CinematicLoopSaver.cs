/*
 * A save-system Saver that remembers whether a cinematic was playing; CinematicStarted and
 * CinematicFinished set the flag, and JsonUtility stores it.
 */
using System;
using VeldeFen.Highwater.Cinematics;
using PixelCrushers;
using UnityEngine;

public class CinematicLoopSaver : Saver
{
    [Serializable]
    public class Data
    {
        public bool isPlaying;
    }

    [SerializeField]
    private CinematicPlayer cinematicPlayer;
    private bool isPlaying;

    public void CinematicStarted()
    {
        isPlaying = true;
    }

    public void CinematicFinished()
    {
        isPlaying = false;
    }

    public override string RecordData()
    {
        Data data = new Data()
        {
            isPlaying = this.isPlaying
        };

        return JsonUtility.ToJson(data);
    }

    public override void ApplyData(string s)
    {
        var data = JsonUtility.FromJson<Data>(s);

        if (data == null)
        {
            return;
        }

        // On load, play is only started when the saved flag is true; ApplyData itself never writes
        // isPlaying.
        if (data.isPlaying)
        {
            cinematicPlayer.Play();
        }
    }
}
