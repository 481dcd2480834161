/*
 * Asset, created from the asset menu, that maps prop aliases to sprites and falls back to a
 * default icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    [CreateAssetMenu(fileName = "PropIconsData", menuName = "Quatevia Icons/prop icons")]
    public class PropIconData : ScriptableObject
    {
        [SerializeField] private Sprite defaultIcon = null;
        [SerializeField] private List<PropIconPair> propIconPairs = null;

        [Serializable]
        public class PropIconPair
        {
            public string propALias = null;
            public Sprite propSprite = null;
        }

        /// <summary>
        /// Returns the sprite of the first pair whose alias matches exactly, including case, and
        /// that sprite may be null. When no pair matches, it returns defaultIcon.
        /// </summary>
        public Sprite GetPropIcon(string propAlias)
        {
            var pair = propIconPairs.Find(p => p.propALias == propAlias);
            if (pair != null)
            {
                return pair.propSprite;
            }

            return defaultIcon;
        }
        
        
    }
}
