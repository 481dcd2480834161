/*
 * Keeps a static registry of characters, filled from BaseCharacter.Register while a pool exists,
 * and looks characters up by the end of their id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Characters
{
    public class CharactersPool : MonoBehaviour
    {
        private static readonly List<ICharacter> _CHARACTERS = new List<ICharacter>();

        private void Awake()
        {
            // Clearing drops characters left from an earlier pool. Characters that woke before
            // this subscription are not added.
            _CHARACTERS.Clear();
            BaseCharacter.Register += Register;
        }

        private void OnDestroy()
        {
            BaseCharacter.Register -= Register;
        }

        void Register(ICharacter obj)
        {
            if (!_CHARACTERS.Contains(obj))
            {
                _CHARACTERS.Add(obj);
            }
        }

        /// <summary>
        /// Returns the first registered character whose id ends with type, skipping inactive ones
        /// unless includeInactive is set. For example, "Guard" matches "Enemy/Guard". Returns null
        /// when none match.
        /// </summary>
        public static ICharacter GetCharacter(string type, bool includeInactive = false)
        {
            for (var i = 0; i < _CHARACTERS.Count; i++)
            {
                var character = _CHARACTERS[i];
                if (character.GetCharacterId().EndsWith(type))
                {
                    if (includeInactive || character.GetTransform().gameObject.activeInHierarchy)
                    {
                        return character;
                    }
                }
            }

            return null;
        }

        public static List<ICharacter> GetAllCharacters() => _CHARACTERS;
    }
}
