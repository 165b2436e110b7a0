using AlneZo.DataClasses;

namespace AlneZo.Printing
{
    /// <summary>
    /// Display text of an event code: the name as German words; a value without a name as its number.
    /// </summary>
    public class EventCodeString
    {
        private EventCodes m_code;

        public EventCodeString(EventCodes _code)
        {
            m_code = _code;
        }

        public override string ToString()
        {
            switch (m_code)
            {
                case EventCodes.Alle_Ereignisse: return MainWindow._Text("Alle Ereignisse");
                case EventCodes.TechnischeMeldungen: return MainWindow._Text("Technische Meldungen");
                case EventCodes.GasAlarme: return MainWindow._Text("Gasalarme");
                case EventCodes.TestModi: return MainWindow._Text("Testmodi");
                case EventCodes.TestAktivierungen: return MainWindow._Text("Testaktivierungen");
                case EventCodes.ErstAlarmZmaZga: return MainWindow._Text("Erstalarm ZMA/ZGA");
                case EventCodes.AufzeichnungsKontrolle: return MainWindow._Text("Aufzeichnungskontrolle");
                case EventCodes.InspektionsAlarme: return MainWindow._Text("Inspektionsalarme");
                default: return MainWindow._Text(m_code.ToString());
            }
        }
    }

    /// <summary>
    /// Display text of a device type: its name.
    /// </summary>
    public class DeviceTypeString
    {
        private DeviceType m_type;

        public DeviceTypeString(DeviceType _type)
        {
            m_type = _type;
        }

        public override string ToString()
        {
            return MainWindow._Text(m_type.ToString());
        }
    }

    /// <summary>
    /// Display text of a CYNETO special version: its name, or its number where it has none.
    /// </summary>
    public class SonderversionString
    {
        private Sonderversion m_version;

        public SonderversionString(Sonderversion _version)
        {
            m_version = _version;
        }

        public override string ToString()
        {
            return MainWindow._Text(m_version.ToString());
        }
    }
}
