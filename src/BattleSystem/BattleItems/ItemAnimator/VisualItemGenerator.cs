/*
 * Acts as a scene-wide registry that maps weapon item types to visual prefabs and names to
 * particle prefabs. It is reached through a static Instance, and whichever component wakes last
 * takes that slot. Get spawns a fresh copy at the origin for the caller to place and activate.
 * GetParticle returns the prefab itself, so callers must instantiate it, as JumpStunAction does.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator
{
    public class VisualItemGenerator : MonoBehaviour
    {
        [SerializeField]
        private List<VisualItem> items = new List<VisualItem>();

        [SerializeField]
        private List<VisualEffect> visualEffects = new List<VisualEffect>();

        public static VisualItemGenerator Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        public VisuaItemObject Get(WeaponItemType itemType)
        {
            // The first matching entry wins, and an unknown type returns null without spawning
            // anything.
            VisualItem item = items.Find(I => I.itemType == itemType);

            if (item == null)
            {
                return null; 
            }

            // The copy stays inactive, so its OnEnable and Start run only once the caller
            // activates it. GetComponent returns null if the prefab has no VisuaItemObject.
            GameObject go = GameObject.Instantiate(item.itemObject, Vector3.zero, Quaternion.identity);
            go.SetActive(false);
            return go.GetComponent<VisuaItemObject>();
        }

        public GameObject GetParticle(string particleID)
        {
            VisualEffect effect = visualEffects.Find(p => p.effectName == particleID);

            if(effect != null)
            {
                return effect.particleEffect;
            }

            return null;
        }
    }

    [System.Serializable]
    public class VisualItem
    {
        [SerializeField]
        public WeaponItemType itemType;

        [SerializeField]
        public GameObject itemObject;
    }

    [System.Serializable]
    public class VisualEffect
    {
        [SerializeField]
        public GameObject particleEffect;

        [SerializeField]
        public string effectName;
    }
}
