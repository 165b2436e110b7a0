namespace IntelHexCodec
{
    /// <summary>
    /// The control bytes of the link. Frames are Intel HEX text lines: SOF ':' starts one and
    /// EOF '\r' ends it, so a line of a firmware file goes out as it is. SOF2 starts a boot
    /// record, whose checksum is not checked. ACK and NAK are the ASCII control bytes of those
    /// names. None of them is a hex digit.
    /// </summary>
    public enum Code : byte
    {
        ACK = 0x06,
        NAK = 0x15,
        SOF = 0x3A,
        SOF2 = 0x3B,
        EOF = 0x0D
    }

    /// <summary>
    /// The record types of the commands. DATA, EOF, BASEADR and JUMP keep the Intel HEX record
    /// types 00, 01, 04 and 05; the gateway's own commands count from 0x10. TransferHelper also
    /// sends the raw types 0xF2 and 0xF7 (cold start).
    /// </summary>
    public enum CommandCode : byte
    {
        DATA = 0x00,
        EOF = 0x01,
        BASEADR = 0x04,
        JUMP = 0x05,
        SOC = 0x10,
        EOC = 0x11,
        RECEIVE = 0x12,
        MEMSEL = 0x13,
        CLEARFLASH = 0x14,
        GETPTRLIST = 0x15,
        DELETEPTR = 0x16
    }

    /// <summary>
    /// The device addressed, packed with the memory selector into a record's address field.
    /// </summary>
    public enum DeviceCode : byte
    {
        STD = 0
    }

    /// <summary>
    /// The memory a command works on. DeviceVersionHelper reads the version block with the
    /// selector 5.
    /// </summary>
    public enum MemSelector : byte
    {
        FLASH = 0,
        BOOT = 1
    }
}
