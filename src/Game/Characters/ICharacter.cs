/*
 * Declares what a character exposes to other systems: its transform, identifier, color, bubble
 * position, bubble sounds inherited from IBubbleSound, its Unit, movement, and boat entry and
 * exit.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Characters
{
    public interface ICharacter : IBubbleSound
    {
        Transform GetTransform();
        void SetParent(Transform transform, bool hasParent);
        string GetCharacterId();
        Color GetCharacterColor();
        Vector3 GetBubbleRootPosition(bool skipCache);
        Unit Unit { get; }
        bool HasPath();
        /// <summary>
        /// The Try variants return a bool reporting success, unlike EnterBoat and ExitBoat, which
        /// return nothing.
        /// </summary>
        bool TryEnterBoat(Transform seat);
        bool TryExitBoat(Vector3 groundPosition);
        void EnterBoat(Transform seat);
        void ExitBoat(Vector3 groundPosition);

        void SwitchToTb();
        void SwitchToRt();

        void GoToPosition(Vector3 position, bool fast);
        void SetPosition(Vector3 position);
        void DisableAvoidance();
        void Stop();
        void StopDialogPositionMovement();
    }

    /// <summary>
    /// Values count from zero in declaration order, so inserting a member renumbers every later
    /// one.
    /// </summary>
    public enum PlayableCharacter
    {
        Nikos,
        Rimbaud,
        Laura,
        George,
        Josephine,
        RangeInsurgent,
        AlfavillianA,
        AlfavillianB,
        TrainTeenager,
        Barba,
        Priest,
        Viking,
        Bear,
        Mila,
    }
}
