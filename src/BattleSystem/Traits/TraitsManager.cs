/*
 * Holds a list of traits built from TraitsDedicated data that is either passed in or read back
 * from one PlayerPrefs key, and writes such data to that key.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class TraitsManager
    {
        List<ITrait> traits = new List<ITrait>();

        public void AddTraits(List<TraitsDedicated> dedicatedTratis)
        {
            foreach (TraitsDedicated dedicatedTrait in dedicatedTratis)
            {
                ITrait trait = TraitsFactory.Generate(dedicatedTrait);
                // A null from the factory is added as well; GetTraitByType never returns it,
                // because null fails every is test.
                this.traits.Add(trait);
            }
        }

        public void LoadSavedTraits(string name)
        {
            String json = PlayerPrefs.GetString("traits");
            // PlayerPrefs.GetString returns an empty string for a missing key, so with nothing
            // saved no traits are added.
            if (json != null && json.Length > 0)
            {
                TraitSaveObject traitSaveObject = JsonUtility.FromJson<TraitSaveObject>(json);
                foreach (TraitsDedicated dedicatedTrait in traitSaveObject.traits)
                {
                    ITrait trait = TraitsFactory.Generate(dedicatedTrait);
                    // HitAndRun is never restored from a save, although AddTraits accepts it.
                    if (!(trait is HitAndRun)) {
                        this.traits.Add(trait);
                    }
                }
            }
        }

        public void SaveTrait(params TraitsDedicated[] traitsDedicated)
        {
            TraitSaveObject traitSaveObject = new TraitSaveObject();
            traitSaveObject.traits = traitsDedicated.ToList();
            String json = JsonUtility.ToJson(traitSaveObject);
            // Each call replaces the whole saved list under the single key.
            PlayerPrefs.SetString("traits", json);
        }

        public ITrait GetTraitByType<T>() where T : ITrait
        {
            // Returns the first trait of type T, or null when none matches.
            return this.traits.Find(TR => TR is T);
        }

        public void ClearTraits()
        {
            this.traits.Clear();
        }

        public static List<TraitsDedicated> ToDedicated(List<ITrait> traits)
        {
            return traits.Select(TraitsFactory.GenerateDedicated).Where(t => t != null).ToList();

        }
    }

    [Serializable]
    public class TraitSaveObject
    {
        [SerializeField]
        public List<TraitsDedicated> traits;
    }
}
