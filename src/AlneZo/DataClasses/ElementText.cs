namespace AlneZo.DataClasses
{
    /// <summary>
    /// The panel's text for one element (zone or detector), with the event code and device type
    /// it applies to.
    /// </summary>
    public class ElementText
    {
        public EventCodes EventCode { get; set; }
        public DeviceType DeviceType { get; set; }
        public byte Panel { get; set; }
        public uint Zone { get; set; }
        public ushort Detectror { get; set; }
        public string Text { get; set; } = "";

        public ElementText()
        {
        }

        public ElementText(EventCodes _code, DeviceType _type, byte _panel, uint _zone, ushort _detector, string _text)
        {
            EventCode = _code;
            DeviceType = _type;
            Panel = _panel;
            Zone = _zone;
            Detectror = _detector;
            Text = _text;
        }
    }
}
