/*
 * Asset holding an ordered list of tutorial steps, each naming a UI element to point at, its text
 * id, an offset and a type. Mandatory steps also carry the tile, phase and action the player must
 * use. Callers read steps by index and by count.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Library;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Tutorial
{
    [CreateAssetMenu(fileName = "TutorialData", menuName = "Quatevia Tools/New Tutorial data", order = 0)]
    public class TutorialData: ScriptableObject
    {
        public enum TutorialElementIdentifier
        {
            CharacterButton,
            EnemyIcon,
            ActionBar,
            ChangeBarIcon,
            SkipButton,
            MoveActionBar,
            AttackActionBar,
            MoveTargetTile,
            AttackTargetTile,
            CharacterInfoLong,
            EnemyInfoLong,
            PropHelp,
            ZoneOfControlHelp,
            CharacterSwapHelp,
            LeverPropActivateHelp,
            Boosters,
            WeaponSelect,
            WeaponAdd,
            Compass,
            BoosterUse,
            BoosterTypes,
            Tile,
            Cliff,
            AttackElements,
            Disarm
        }

        public enum ActionPhase
        {
            Selection,
            Execution
        }
        
        public enum ActionType
        {
            Move,
            Attack,
            WeaponAdd
        }
        
        public enum TutorialElementType
        {
            Mandatory,
            Optional,
            Default
        }
        
        [System.Serializable]
        public class TutorialDataElement
        {
            [SerializeField] public TutorialElementIdentifier identifier;
            [SerializeField] public string textID;
            [SerializeField] public Vector2 cornerOffset;
            
            /// <summary>
            /// The ShowIf on mandatoryInfo below is keyed to this field being Mandatory.
            /// </summary>
            [SerializeField] public TutorialElementType elementType = TutorialElementType.Default;
            [ShowIf("elementType", TutorialElementType.Mandatory)]
            [SerializeField] public MandatoryTutorialElement mandatoryInfo;
            /// <summary>
            /// New list entries start at 134 by 134.
            /// </summary>
            [SerializeField] public Vector2 actionButtonSize = new Vector2(134, 134);
        }
        
        [System.Serializable]
        public class MandatoryTutorialElement
        {
            [SerializeField] public string tileName;
            [SerializeField] public ActionPhase actionPhase;
            [SerializeField] public ActionType actionType;
        }
        
        [SerializeField] private List<TutorialDataElement> tutorialElements;

        /// <summary>
        /// Falls back to a fixed error string when the index has no element, so an out-of-range
        /// index yields text rather than null.
        /// </summary>
        public string GetTutorialID(int index)
        {
            return GetTutorialItem(index)?.textID ?? "ERROR NO TUTORIAL FOUND";
        }
        
        public int TutorialCount()
        {
            return tutorialElements.Count;
        }

        public TutorialDataElement GetTutorialItem(int index)
        {
            // ElementAtOrDefault returns null for a negative index or one past the end, for
            // example index 5 of a five-element list, instead of throwing.
            return tutorialElements.ElementAtOrDefault(index);
        }
    }
}
