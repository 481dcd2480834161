/*
 * Scene-keyed asset data for the quest map. Each LevelQuestPair bundles a scene's quests, map art
 * and orientation, and markers that tie world points to map points, which MapPositions uses to
 * place icons.
 */
using VeldeFen.Highwater.Game.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.UI.QuestUI
{
    [CreateAssetMenu(fileName = "LevelQuestData", menuName = "Game Quests/Level quest data")]
    public class LevelQuestData : ScriptableObject
    {
        [SerializeField]
        private List<LevelQuestPair> levelQuestList;

        /// <summary>
        /// Returns the first entry whose scene matches exactly, or null when none does, so callers
        /// must handle a scene without an entry.
        /// </summary>
        public LevelQuestPair GetQuestsForScene(string scene)
        {
            return levelQuestList.Find(q => q.scene == scene);
        }
    }

    [Serializable]
    public class LevelQuestPair
    {
        public string scene;
        public List<QuestConversationItem> mandatoryQuests;
        public List<QuestConversationItem> optionalQuests;
        public float mapOrientationAngle;
        public Sprite mapSprite;
        public List<LevelQuestMarker> markers;
    }

    [Serializable]
    public class LevelQuestMarker
    {
        public string name;
        public Vector2 mapMarkerPos;
        public Vector3 worldMarkerPos;
    }
}
