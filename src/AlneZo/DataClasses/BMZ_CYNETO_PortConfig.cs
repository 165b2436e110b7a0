namespace AlneZo.DataClasses
{
    /// <summary>
    /// The serial settings of one of the gateway's ports (to the BMZ or to the CYNETO).
    /// </summary>
    public class BMZ_CYNETO_PortConfig
    {
        public int Baudrate { get; set; } = 9600;
        public ParityBits Parity { get; set; }
        public StopBits StopBit { get; set; }
        public byte PortAdress { get; set; }
        public byte DataBits { get; set; } = 8;
    }
}
