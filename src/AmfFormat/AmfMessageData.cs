/*
 * Plain holder for an AMF message's target URI, response URI and payload.
 */
namespace NetMonitor.AmfFormat
{
    class AmfMessageData
    {
        public string TargetURI;
        public string ResponseURI;
        public AmfData Data;
    }
}
