/*
 * Picks the ending. Awake evaluates a Dialogue System Lua condition and activates exactly one of
 * the win and loss cinematics, and Start then records in the settings that the game has been
 * finished.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Messages
{
    public class SetCreditsTrue : MonoBehaviour
    {
        [SerializeField] private GameObject winCinematic;
        [SerializeField] private GameObject looseCinematic;

        [Header("After battle")]
        [SerializeField, LuaConditionsWizard] private string coditionWinLoose;

        private void Awake()
        {
            var winn = Lua.IsTrue(coditionWinLoose);
            winCinematic.SetActive(winn);
            looseCinematic.SetActive(!winn);
        }

        private void Start()
        {
            UI.Settings.SettingsValues.SetGameFinished();
        }
    }
}
