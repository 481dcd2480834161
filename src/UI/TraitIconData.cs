/*
 * Asset that maps trait types to sprites, with a default icon for unmapped types.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Traits;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    [CreateAssetMenu(fileName = "TraitIconsData", menuName = "Game Icons/trait icons", order = 0)]

    public class TraitIconData : ScriptableObject
    {
        [System.Serializable]
        public class TraitIconPair
        {
            public TraitsType traitsType;
            public Sprite traitSprite;
        }

        [SerializeField] private Sprite defaultIcon;
        [SerializeField] private List<TraitIconPair> buffIconPairs;
        public Sprite GetTraitIcon(TraitsType traitsType)
        {
            // List.Find returns the first matching pair, so with duplicate entries for one type
            // the earlier one wins; no match returns the default icon.
            var result = buffIconPairs.Find(p => p.traitsType == traitsType);
            if (result != null)
            {
                return result.traitSprite;
            }
            else
            {
                return defaultIcon;
            }
        }

    }
}
