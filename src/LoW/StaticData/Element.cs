/*
 * Elements numbered 1–4 in cycle order, which ElementStr relies on.
 */
namespace NetMonitor.LoW.StaticData
{
    enum Element
    {
        None = 0,
        Earth = 1,
        Water = 2,
        Fire = 3,
        Wind = 4
    }
}
