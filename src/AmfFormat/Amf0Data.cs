namespace NetMonitor.AmfFormat
{
    /// <summary>
    /// AMF0 type markers, the byte written before each value.
    /// </summary>
    enum Amf0Data : byte
    {
        Number = 0x00,
        Boolean = 0x01,
        String = 0x02,
        Object = 0x03,
        Null = 0x05,
        Undefined = 0x06,
        EcmaArray = 0x08,
        ObjectEnd = 0x09,
        Array = 0x0A,
    }
}
