/*
 * A ScriptableObject asset that maps dialogue actor names to portrait sprites by name prefix,
 * falling back to a default icon when no prefix matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;

[CreateAssetMenu(fileName = "CharacterIconsData", menuName = "Quatevia Icons/charcter icons")]
public class CharacterIconsData : ScriptableObject
{
    [Serializable]
    public class CharacterIconPair
    {
        [ActorPopup(true)]
        public string character;
        public Sprite characterSprite;
    }

    [SerializeField]
    private Sprite defaultIcon;
    [SerializeField]
    private List<CharacterIconPair> characterIconPairs;

    public Sprite GetCharacterIcon(string character)
    {
        // Find returns the first pair whose name is a prefix of the argument, so list order
        // settles overlaps: with "Ab" listed before "Abc", the name "Abcd" gets the "Ab" sprite.
        var pair = characterIconPairs.Find((p) => {return character.StartsWith(p.character);});

        if (pair != null)
        {
            return pair.characterSprite;
        }
        return defaultIcon;
    }

    /// <summary>
    /// Returns the matched prefix as the short ID, or the input unchanged when nothing matches.
    /// </summary>
    public string GetCharacterShortID(string character)
    {
        var pair = characterIconPairs.Find((p) => { return character.StartsWith(p.character); });

        if (pair != null)
        {
            return pair.character;
        }
        return character;
    }
}
