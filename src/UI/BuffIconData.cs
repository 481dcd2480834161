/*
 * Asset that maps buff ids to sprites. GetBuffIcon scans the pair list for the first entry with a
 * matching id, so with duplicates the earliest entry wins. When no entry matches, it falls back to
 * the default icon.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace VeldeFen.Highwater.UI
{
    [CreateAssetMenu(fileName = "BuffIconsData", menuName = "Quatevia Icons/buff icons", order = 0)]
    public class BuffIconData : ScriptableObject
    {
        [Serializable]
        public class BuffIconPair
        {
            public BuffID buffID;
            public Sprite buffSPrite;
        }

        [SerializeField] private Sprite defaultIcon;
        [SerializeField] private List<BuffIconPair> buffIconPairs;

        public Sprite GetBuffIcon(BuffID buffID)
        {
            var pair = buffIconPairs.Find(p => p.buffID == buffID);

            return pair != null ? pair.buffSPrite : defaultIcon;
        }
    }
}
