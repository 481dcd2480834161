/*
 * Enumerates the game's states, such as realtime, dialog, battle, pause and photo.
 */
namespace VeldeFen.Highwater.Game
{
    public enum GameState
    {
        Realtime,
        Cinematic,
        Dialog,
        PreparingForBattle,
        Battle,
        LoadingTransition,
        GamePaused,
        TakePhoto
    }
}
