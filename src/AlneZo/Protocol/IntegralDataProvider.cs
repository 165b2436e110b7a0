/*
 * Supplies the settings blocks and option lists for protocol number 38, using the same decode,
 * override and re-encode pattern for the general block as the other providers. Line settings are
 * 9600 baud with even parity and IMT address 0. It also reports which text placeholders may be
 * used and that no text wait time is needed. Each method returns newly built data on every call.
 */
using System.Collections.Generic;

using static IntelHexComm.Structures.Kdf;
using AlneZo.KdfInterpreter;
using AlneZo.Support;
using AlneZo.DataClasses;

namespace AlneZo.Protocol
{
    public class IntegralDataProvider : ProtocolSpecificDataProvider
    {
        public override byte[] GetTkdAllgemein()
        {
            TKDAllgemein info = Sylelia.Utils.buffer_to_struct<TKDAllgemein>(base.GetTkdAllgemein());

            info.Protocol = 38;
            info.SIObaud = 9600;
            // Parity is stored as the character code of 'e', while the IHD and NSC providers
            // assign the number 110 directly.
            info.SIOparity = (byte)'e';
            // Address 0, where the IHD providers use 1 and NSC uses 2.
            info.IMTAddress = 0;

            for (int i = 0; i < info.Sys.Length; i++)
                info.Sys[i] = 0;
            
            return Sylelia.Utils.struct_to_buffer<TKDAllgemein>(ref info);
        }

        public override TKDSio GetBMZSio()
        {
            TKDSio sio = Sylelia.Utils.create_struct<TKDSio>();

            sio.Protokoll = SIOPROT_BMZ;
            sio.Baud = 9600;   
            // Even parity, as the 'e' parity in the general block.
            sio.Paritaet = SIOPARITY_EVEN;
            sio.DatenBits = 8;
            sio.StopBits = STOPBITS_1;

            return sio;
        }
        
        /// <summary>
        /// Like the IHD table, each code maps to itself except the last entry, 0xffff to 0xff.
        /// Compared with IHD, codes 4 and 93 are missing and 73 and 86 are added.
        /// </summary>
        public override byte[] GetTkdCode()
        {
            AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry[] codeTable =
            {
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 0, InternCode = 0 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 1, InternCode = 1 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 3, InternCode = 3 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 19, InternCode = 19 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 37, InternCode = 37 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 47, InternCode = 47 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 48, InternCode = 48 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 73, InternCode = 73 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 86, InternCode = 86 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 0xffff, InternCode = 0xff }
            };

            return AlneZo.KdfInterpreter.KdfHelper.BuildCodeTable(codeTable);
        }

        /// <summary>
        /// Compared with IHD, Informationen is missing and InspektionsAlarme and Revisionen are
        /// added. The trailing comma after the last element is allowed in a C# array initializer.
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
                EventCodes.Aktivierungen,
                EventCodes.InspektionsAlarme,
                EventCodes.Revisionen,
            };

            return new List<EventCodes>(supportedEventCodes);
        }

        /// <summary>
        /// Lists the placeholders allowed in texts for this protocol and returns them in array
        /// order as a new list.
        /// </summary>
        public override List<Placeholder> GetSupportedTextPlaceholder()
        {
            Placeholder[] supportedTextPlaceholder =
            {
                Placeholder.EventText,
                Placeholder.AddressText,
                Placeholder.ObjectText,
                Placeholder.ElementText,
                Placeholder.EventTime,
                Placeholder.EventDate,
                Placeholder.SystemTime,
                Placeholder.SystemDate,
                Placeholder.HexCode
            };

            return new List<Placeholder>(supportedTextPlaceholder);
        }

        /// <summary>
        /// A short list of 14 types, returned in array order.
        /// </summary>
        public override List<DeviceType> GetSupportedDeviceTypes()
        {
            DeviceType[] supportedDeviceTypes =
            {
                DeviceType.DEV_GRPMELD,
                DeviceType.DEV_COM,
                DeviceType.DEV_IN,
                DeviceType.DEV_OUT,
                DeviceType.DEV_EXT,
                DeviceType.DEV_ABF, // neu versus NSC
                DeviceType.DEV_AKKU,
                DeviceType.DEV_NETZ,
                DeviceType.DEV_FBF,
                DeviceType.DEV_UZ,
                DeviceType.DEV_LINE,
                DeviceType.DEV_LOOP,
                DeviceType.DEV_LOESCH,
                DeviceType.DEV_SYS
            };

            return new List<DeviceType>(supportedDeviceTypes);
        }

        /// <summary>
        /// Reports no text wait time, which is consistent with DefaultTextWaitTime returning 0
        /// below.
        /// </summary>
        public override bool ProtocolNeedsTextWaitTime
        {
            get
            {
                return false;
            }
        }

        public override ushort DefaultTextWaitTime
        {
            get
            {
                return 0;
            }
        }
    }
}
