namespace IntelHexComm.KdfInterpreter
{
    /// <summary>
    /// Reads a .kdf image into a configuration.
    /// </summary>
    public interface IKdfReader
    {
        bool ReadKdf(byte[] _kdf);
        byte ProtocolNo { get; }
    }

    /// <summary>
    /// Writes a configuration as a .kdf image.
    /// </summary>
    public interface IKdfWriter
    {
        bool WriteKdf(out byte[] _kdf);
    }
}
