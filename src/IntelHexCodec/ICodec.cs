namespace IntelHexCodec
{
    /// <summary>Raised with a frame the codec has encoded or decoded.</summary>
    public delegate void FrameCallback(int _job, byte[] _data);

    /// <summary>Raised when a NAK with its code has been decoded.</summary>
    public delegate void NakCallback(int _job, byte _code);

    /// <summary>Raised when an ACK has been decoded.</summary>
    public delegate void AckCallback(int _job);

    /// <summary>
    /// Turns records into frames for the link and the link's bytes back into frames, acks and naks.
    /// </summary>
    public interface ICodec
    {
        event FrameCallback FrameDecoded;
        event FrameCallback FrameEncoded;
        event FrameCallback FrameError;
        event NakCallback FrameNak;
        event AckCallback FrameAck;

        void Encode(int _job, byte[] _data);
        bool Decode(byte[] _input, int _size);
    }

    /// <summary>Turns one byte into the characters sent for it, read one by one with get.</summary>
    public interface IEncoder
    {
        bool put(byte _b);
        byte get();
        void reset();
    }

    /// <summary>Collects received characters until a byte is complete, which get then returns.</summary>
    public interface IDecoder
    {
        bool put(byte _b);
        byte get();
        void reset();
    }

    /// <summary>A command as the bytes a codec encodes.</summary>
    public interface ICommand
    {
        byte[] ToBuffer();
        ICommand FromBuffer(byte[] _data);
    }
}
