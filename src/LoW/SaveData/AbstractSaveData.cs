/*
 * Save-data class holding a read-only unsigned unique ID field.
 */
using NetMonitor.Properties;

namespace NetMonitor.LoW.SaveData
{
    class AbstractSaveData
    {
        readonly uint UniqueID;
    }
}
