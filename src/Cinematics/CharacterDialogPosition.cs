using System;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Cinematics
{
    /// <summary>
    /// Spot a character walks or teleports to when its conversation starts; it is released when the
    /// conversation ends.
    /// </summary>
    public class CharacterDialogPosition : MonoBehaviour
    {
        [ActorPopup]
        [SerializeField]
        private string character;

        [SerializeField] private bool run;
        [SerializeField] private bool teleport;
        [SerializeField] private bool followAfterTeleport;
        [SerializeField] private bool followOnFinish = true;

        public static event Action<string, Transform, bool, bool> GoToPosition;
        public static event Action<string, Transform, bool, bool> GoToPositionFollow;
        public static event Action<string, bool> DialogAtPositionFinished;

        public void IssueGoToCommand()
        {
            if (followAfterTeleport)
                GoToPositionFollow?.Invoke(character, transform, run, teleport);
            else
                GoToPosition?.Invoke(character, transform, run, teleport);
        }

        public void DialogFinished()
        {
            DialogAtPositionFinished?.Invoke(character, followOnFinish);
        }
    }
}
