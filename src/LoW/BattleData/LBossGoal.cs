/*
 * Goal kinds for an LBoss battle, with None as zero.
 */
using NetMonitor.AmfFormat;

namespace NetMonitor.LoW.BattleData
{
    enum LBossGoal
    {
        None = 0,
        Kill = 1,
        HP1 = 2,
        Reward = 3
    }
}
