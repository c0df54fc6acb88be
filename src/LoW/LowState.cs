/*
 * Mode states numbered implicitly from zero, starting at None.
 */
namespace NetMonitor.LoW
{
    enum LowState
    {
        None,
        Town,
        LBossList,
        LBoss,
        Tower,
        Tower_Opponent,
        Quest,
        Friends
    }
}
