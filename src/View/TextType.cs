/*
 * Message categories sent along with console text, with None as zero.
 */
namespace NetMonitor.View
{
    enum TextType
    {
        None,
        Warnning,
        Caption,
        Error,
        FileLoad,
        Network,
    }
}
