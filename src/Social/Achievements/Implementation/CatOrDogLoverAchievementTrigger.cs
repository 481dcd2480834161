/*
 * Tracks dog petting on this instance to grant DogLover on exactly the second pet. CatPerson is
 * granted only if no dog was petted; the count is not saved.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace VeldeFen.Highwater.Social.Achievements.Implementation
{
    public class CatOrDogLoverAchievementTrigger : MonoBehaviour
    {
        private int numberOfDogPets = 0;

        [UsedImplicitly]
        public void PetDog()
        {
            numberOfDogPets++;
            // Uses == so only the second pet triggers, not the third or later ones.
            if (numberOfDogPets == 2)
            {
                AchievementManager.Trigger(AchievementId.DogLover);
            }
        }

        [UsedImplicitly]
        public void TryTriggerCatPerson()
        {
            if (numberOfDogPets > 0)
            {
                return;
            }

            AchievementManager.Trigger(AchievementId.CatPerson);
        }
    }
}
