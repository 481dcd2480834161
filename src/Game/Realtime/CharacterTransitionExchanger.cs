/*
 * Marks party members whose character id appears in one of two inspector lists, so that they skip
 * the boat enter or exit transition. These methods only ever set the flags to true. Members that
 * are not listed keep whatever flag they already had.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.Game.Characters;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class CharacterTransitionExchanger : MonoBehaviour
    {
        /// <summary>
        /// Actor names compared with GetCharacterId; when this list is empty, FilterEnterParty
        /// changes nothing.
        /// </summary>
        [SerializeField, ActorPopup(false)] private List<string> skipEnterTransitionCharacters;
        [SerializeField, ActorPopup(false)] private List<string> skipExitTransitionCharacters;

        public void FilterEnterParty(List<BaseCharacter> party)
        {
            // The count check only skips the loop. Each member still costs a linear Contains scan
            // of the list.
            if (skipEnterTransitionCharacters.Count > 0)
            {
                party.ForEach(
                    p =>
                    {
                        if (skipEnterTransitionCharacters.Contains(p.GetCharacterId()))
                        {
                            p.SkipEnterBoat = true;
                        }
                    }
                );
            }
        }

        public void FilterExitParty(List<BaseCharacter> party)
        {
            if (skipExitTransitionCharacters.Count > 0)
            {
                party.ForEach(
                    p =>
                    {
                        if (skipExitTransitionCharacters.Contains(p.GetCharacterId()))
                        {
                            p.SkipExitBoat = true;
                        }
                    }
                );
            }
        }
    }
}
