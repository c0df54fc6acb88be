/*
 * Holds one archive's header and message arrays, keeping the references passed to the constructor
 * in read-only fields.
 */
namespace NetMonitor.AmfFormat
{
    class Amf0Archive
    {
        public readonly AmfHeaderData[] Headers;
        public readonly AmfMessageData[] Messages;

        public Amf0Archive(AmfHeaderData[] headerArray, AmfMessageData[] mesArray)
        {
            Headers = headerArray;
            Messages = mesArray;
        }
    }
}
