/*
 * LBoss information levels, with None as the zero default.
 */
namespace NetMonitor.LoW
{
    enum LBossInfo
    {
        None = 0,
        Unknown = 1,
        Calculated = 2
    }
}
