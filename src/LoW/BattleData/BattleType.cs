/*
 * Battle kinds, with None as the zero default.
 */
using NetMonitor.AmfFormat;

namespace NetMonitor.LoW.BattleData
{
    enum BattleType
    {
        None = 0,
        Tower = 1,
        LBoss = 2,
    }

}
