/*
 * Holds a response's content encoding, length and type, and prints Empty when the length is zero.
 */
namespace NetMonitor.Network
{
    using BravaLix._Library;

    internal struct HttpHeader
    {
        public string ContentEncoding { get; set; }
        public int ContentLength { get; set; }
        public string ContentType { get; set; }

        public override string ToString()
        {
            if (ContentLength == 0)
            {
                return "Empty";
            }
            return "type = " + ContentType + ": length = " + ContentLength;
        }
    }
}
