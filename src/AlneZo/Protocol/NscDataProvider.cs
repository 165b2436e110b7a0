/*
 * Supplies the settings blocks and option lists for protocol number 50 at 9600 baud, parity value
 * 110 and IMT address 2. Unlike the other providers, its code table is not written out. It is
 * derived from the supported event code list, so that list decides both which events are offered
 * and how they are translated.
 */
using System.Collections.Generic;
using static IntelHexComm.Structures.Kdf;
using AlneZo.KdfInterpreter;
using AlneZo.Support;
using AlneZo.DataClasses;

namespace AlneZo.Protocol
{
    public class NscDataProvider : ProtocolSpecificDataProvider
    {
        public override byte[] GetTkdAllgemein()
        {
            TKDAllgemein info = Sylelia.Utils.buffer_to_struct<TKDAllgemein>(base.GetTkdAllgemein());

            info.Protocol = 50;
            info.SIObaud = 9600;
            info.SIOparity = 110;
            info.IMTAddress = 2;

            for (int i = 0; i < info.Sys.Length; i++)
                info.Sys[i] = 0;
            
            return Sylelia.Utils.struct_to_buffer<TKDAllgemein>(ref info);
        }
        
        public override TKDSio GetBMZSio()
        {
            TKDSio sio = Sylelia.Utils.create_struct<TKDSio>();

            sio.Protokoll = SIOPROT_BMZ;
            sio.Baud = 9600;   
            sio.Paritaet = SIOPARITY_NONE;
            sio.DatenBits = 8;
            sio.StopBits = STOPBITS_1;

            return sio;
        }

        /// <summary>
        /// The order here carries into the code table built in GetTkdCode. Hinweise appears only in
        /// this provider's list.
        /// </summary>
        public override List<EventCodes> GetSupportedEventCodes()
        {
            EventCodes[] supportedEventCodes =
            {
                EventCodes.Alle_Ereignisse,
                EventCodes.Alarme,
                EventCodes.Störungen,
                EventCodes.Abschaltungen,
                EventCodes.TechnischeMeldungen,
                EventCodes.Voralarme,
                EventCodes.InspektionsAlarme,
                EventCodes.Aktivierungen,
                EventCodes.Revisionen,
                EventCodes.Hinweise
            };

            return new List<EventCodes>(supportedEventCodes);
        }

        public override byte[] GetTkdCode()
        {
            // The table comes from GetSupportedEventCodes, so adding or removing an event code
            // there changes the table as well. An empty byte array is passed as the second
            // argument.
            return KdfHelper.BuildOneToOneCodeTable(GetSupportedEventCodes(), new byte[0]);
        }
        
        /// <summary>
        /// DEV_VERZ is in this list but not in the IHD or Integral lists.
        /// </summary>
        public override List<DeviceType> GetSupportedDeviceTypes()
        {
            DeviceType[] supportedDeviceTypes =
            {
                DeviceType.DEV_AK,
                DeviceType.DEV_AKKU,
                DeviceType.DEV_AK_F,
                DeviceType.DEV_BFST,
                DeviceType.DEV_COM,
                DeviceType.DEV_EARTH,
                DeviceType.DEV_ERKUND,
                DeviceType.DEV_FSD,
                DeviceType.DEV_GRPMELD,
                DeviceType.DEV_IN,
                DeviceType.DEV_LB,
                DeviceType.DEV_LOESCH,
                DeviceType.DEV_LOOP,
                DeviceType.DEV_MELD,
                DeviceType.DEV_NETW,
                DeviceType.DEV_NETZ,
                DeviceType.DEV_OUT,
                DeviceType.DEV_RELAY,
                DeviceType.DEV_REV,
                DeviceType.DEV_SYS,
                DeviceType.DEV_UE,
                DeviceType.DEV_UE_F,
                DeviceType.DEV_VERZ
            };

            return new List<DeviceType>(supportedDeviceTypes);
        }
    }
}
