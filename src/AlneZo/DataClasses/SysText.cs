namespace AlneZo.DataClasses
{
    /// <summary>
    /// The gateway's text for one event code (code text).
    /// </summary>
    public class SysText
    {
        public EventCodes EventCode { get; private set; }
        public string Text { get; private set; }

        public SysText(EventCodes _eventCode, string _text)
        {
            EventCode = _eventCode;
            Text = _text;
        }
    }
}
