/*
 * Grants its achievement when a collider with the configured tag enters the trigger, or when
 * TriggerAchievement is called from elsewhere. It then deactivates its own object, so it fires
 * once until it is reactivated.
 */
using Cinemachine;
using JetBrains.Annotations;
using UnityEngine;

namespace VeldeFen.Highwater.Social.Achievements.Implementation
{
    public class AchievementTrigger : MonoBehaviour
    {
        [TagField] [SerializeField] private string tagToTrigger;
        [SerializeField] private AchievementId achievementId;

        private void OnTriggerEnter(Collider col)
        {
            if (col.CompareTag(tagToTrigger))
            {
                TriggerAchievement();
            }
        }

        [UsedImplicitly]
        public void TriggerAchievement()
        {
            AchievementManager.Trigger(achievementId);
            gameObject.SetActive(false);
        }
    }
}
