/*
 * Lists character identifiers as const strings, each made of a category prefix (Party, Enemy or
 * Animal), a slash and a name.
 */
namespace VeldeFen.Highwater.Game.Characters
{
    public static class CharacterId
    {
        public const string NIKOS = "Party/Nikos";
        public const string GEORGE = "Party/George";
        public const string RIMBAUD = "Party/Rimbaud";
        public const string LAURA = "Party/Laura";

        public const string PIG_MONSTER_RORY = "Animal/PigMonster";
        /// <summary>
        /// Unlike the other values, this one carries a '#'-separated suffix after its name, so it
        /// must be matched in full as written.
        /// </summary>
        public const string DOCTOR = "Enemy/Doctor#Combat 17 Monster";
        public const string TRAIN_TEENAGER = "Party/Train Teenager";
        public const string SUICIDAL_GUARD = "Enemy/Suicidal Guard";
        /// <summary>
        /// The C# names and the string values differ here and on the next line, so search by the
        /// string value when matching these identifiers.
        /// </summary>
        public const string MELEE_ALPHAVILLIAN = "Enemy/AlfavillianA";
        public const string RANGE_ALPHAVILLIAN = "Enemy/AlfavillianB";
        public const string MELEE_INSURGENT = "Enemy/Melee Insurgent";
        public const string RANGE_INSURGENT = "Enemy/Range Insurgent";
        public const string DOG = "Animal/Dog";
        public const string DRONE = "Enemy/Drone";
        public const string BASIC_ROBOT = "Enemy/RobotBasic";
        public const string BUTCHER = "Enemy/Butcher";
        public const string TRAIN_MEN = "Enemy/Train Person A";
        public const string TRAIN_MEN_MELEE = "Enemy/Train Person B";

        public const string BARBA = "Party/Barba";
        public const string PRIEST = "Party/Priest";
        public const string VIKING = "Enemy/Viking";
        public const string BEAR = "Animal/Bear";
        public const string MILA = "Party/Mila";
        public const string JOSEPHINE = "Party/Josephine";

        public const string AMPHIBIA = "Animal/Amphibia";
    }
}
