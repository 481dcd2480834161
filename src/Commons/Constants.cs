/*
 * Holds compile-time string keys naming dialogue variables, nested under DialogueVariables so
 * callers share one spelling of each.
 */
namespace VeldeFen.Highwater.Commons
{
    public static class Constants
    {
        public static class DialogueVariables
        {
            public const string SUICIDAL_ALIVE = "SuicidalAlive";
            public const string SUICIDAL_BURNING = "SuicidalBurning";
            public const string SUICIDAL_IN_WATER = "SuicidalInWater";
            public const string SUICIDAL_IN_PARTY = "SuicidalInParty";

            /// <summary>
            /// The C# name and the string value differ here and on the next line, so search by the
            /// string value when tracing where the variable is set.
            /// </summary>
            public const string PRIEST_IN_PARTY = "Dlc_Aftermath_Drive_PriestInParty";
            public const string LEVEL6_CHOSEN_BATTLE = "Chapter_06_SelectedEnemy";

            public const string FLASH_OVERWATCH_COUNTER = "FlashInterruptCounter";
            public const string ALIVE_CITIZENS_COUNTER = "AliveCitizens";
            public const string IS_ROBOT_HACKED = "HackedRobot";
            public const string IS_DRONE_HACKED = "HackedDrone";
            public const string IS_DOG_HACKED = "HackedDog";
        }
    }
}
