/*
 * Immunity flags use powers of two, so several can combine with bitwise OR.
 */
namespace NetMonitor.LoW
{
    enum BattleAbility
    {
        None = 0,
        ImmuneToPhysical = 1,
        ImmuneToMagic = 2,
        ImmuneToNoElement = 4,
        ImmuneToEarth = 8,
        ImmuneToWater = 16,
        ImmuneToFire = 32,
        ImmuneToWind = 64,
    }
}
