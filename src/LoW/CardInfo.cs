/*
 * Card information levels, ordered 0–4 from None up to Complete.
 */
namespace NetMonitor.LoW
{
    enum CardInfo
    {
        None = 0,
        Unknown = 1,
        Virtual = 2,
        Calculated = 3,
        Complete = 4,
    }
}
