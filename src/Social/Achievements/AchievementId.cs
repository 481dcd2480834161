/*
 * Lists twenty achievement identifiers numbered from zero in declaration order, so inserting or
 * reordering members changes every later value.
 */
namespace VeldeFen.Highwater.Social.Achievements
{
    public enum AchievementId
    {
        MovieTriviaNights,
        PerfectRun,
        UnbalancedMechanic,
        ChessPuzzle,
        LongTermConsequences,
        Hurricane,
        RevengeOfThePig,
        MadeIt,
        KidneySold,
        LeavingEarth,
        DogLover,
        CatPerson,
        Expert,
        MVP,
        GoodSamaritan,
        SayCheese,
        HighwaterToday,
        Bookworm,
        SupplementJunkie,
        Boondoggle
    }
}
