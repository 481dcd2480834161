/*
 * A save-system Saver that stores whether a quest collectable has been put into the boat and
 * restores it there on load.
 */
using System;
using VeldeFen.Highwater.Game.Realtime;
using PixelCrushers;
using UnityEngine;

public class CollectableBoatSaver : Saver
{
    // data
    [Serializable]
    public class Data
    {
        public bool IsInBoat;
    }

    private bool isInBoat;

    [SerializeField]
    public QuestCollectable questCollectable;

    public void SetInBoat()
    {
        isInBoat = true;
    }

    public override string RecordData()
    {
        var data = new Data()
        {
            IsInBoat = isInBoat
        };
        return SaveSystem.Serialize(data);
    }

    public override void ApplyData(string s)
    {
        var data = SaveSystem.Deserialize<Data>(s);
        if (data == null)
        {
            return;
        }

        // No method here sets the flag back to false; only loading a saved false clears it.
        isInBoat = data.IsInBoat;
        if (isInBoat)
        {
            questCollectable.PutInBoat(true, questCollectable.transform);
            // After PutInBoat, setting the local position and rotation to zero puts the
            // collectable at the origin of its parent.
            questCollectable.transform.localPosition = Vector3.zero;
            questCollectable.transform.localEulerAngles = Vector3.zero;
        }
    }
}
