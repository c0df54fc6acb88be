/*
 * Holds one decoded AMF0 header: its name, flag byte and optional value.
 */
namespace NetMonitor.AmfFormat
{
    class AmfHeaderData
    {
        public string HeaderName;
        public bool Flag;
        public AmfData HeaderData;
    }
}
