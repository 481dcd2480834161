/*
 * Enumerates observable items with explicit numeric values, so each number stays fixed even if
 * members are reordered.
 */
namespace VeldeFen.Highwater.Game.Realtime
{
    public enum ObservableItem
    {
        /// <summary>
        /// ProteinBar is 0 and the next member jumps to 12, leaving 1 to 11 unassigned, so casting
        /// those numbers yields no named member.
        /// </summary>
        ProteinBar = 0,
        PieceOfCake = 12,
        Ouzo = 13,
        FishingRod = 14,
        Harpoon = 15,
        Oar = 16,
        Wrench = 17,
        Crowbar = 18,
        Knife = 19,
        Shiv = 20,
        Crossbow = 21,
        AK47 = 22,
        Supermale = 23,
        Crutch = 24,
        Katana = 25,
        Sword = 26,
        NailGun = 27,
        Shotgun = 28,
        Hatchet = 29,
        Coffee = 30,
        Painkillers = 31,
        SnackBar = 32,
        DasSpeedStimulantTabletten = 33,
        FAAK = 34,
        BetonburgBeans = 35,
        GoopgleCream = 36,
        RandomUppers = 37,
        OffBrandSteroidGummies = 38,
        Ibupropen = 39,
        SalinasMax = 40,
        GreenBeanPainKillers = 41,
        Vitaboost = 42,
        AlgaeSchnapps = 43,
        MeteorFe = 44,
        AlphaCans = 45,
        Drigem = 46,
        /// <summary>
        /// None sits at 1000, well away from the item range that ends at 46.
        /// </summary>
        None = 1000
    }
}
