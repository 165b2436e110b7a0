/*
 * Supplies the settings blocks and option lists for one serial protocol. The general block is
 * built by decoding the base provider's bytes into a TKDAllgemein struct, overwriting protocol,
 * baud, parity and address, clearing Sys and encoding it again, so any field not set here keeps
 * the base value. A separate TKDSio describes the same line settings, and the event code table,
 * event codes and device types are fixed arrays. Each call builds new structs and lists, so
 * callers can change a result without affecting later calls. IhdObdabexDataProvider derives from
 * this class and changes only the baud rate.
 */
using System.Collections.Generic;

using static IntelHexComm.Structures.Kdf;
using AlneZo.KdfInterpreter;
using AlneZo.Support;
using AlneZo.DataClasses;

namespace AlneZo.Protocol
{
    public class IhdDataProvider : ProtocolSpecificDataProvider
    {
        public override byte[] GetTkdAllgemein()
        {
            // Fields not assigned below keep whatever base.GetTkdAllgemein produced, so changes in
            // the base block still reach this protocol.
            TKDAllgemein info = Sylelia.Utils.buffer_to_struct<TKDAllgemein>(base.GetTkdAllgemein());

            info.Protocol = 41;
            info.SIObaud = 19200;
            info.SIOparity = 110;
            info.IMTAddress = 1;

            // Every Sys entry is zeroed whatever the base block held; if Sys is empty the loop
            // does nothing.
            for (int i = 0; i < info.Sys.Length; i++)
                info.Sys[i] = 0;
            
            return Sylelia.Utils.struct_to_buffer<TKDAllgemein>(ref info);
        }
        
        /// <summary>
        /// Builds a new serial description with 19200 baud, no parity, 8 data bits and one stop
        /// bit. The baud matches SIObaud in GetTkdAllgemein, so changing one without the other
        /// makes the two blocks disagree.
        /// </summary>
        public override TKDSio GetBMZSio()
        {
            TKDSio sio = Sylelia.Utils.create_struct<TKDSio>();

            // SIOPROT_BMZ is the value used by every provider shown here.
            sio.Protokoll = SIOPROT_BMZ;
            sio.Baud = 19200;   
            sio.Paritaet = SIOPARITY_NONE;
            sio.DatenBits = 8;
            sio.StopBits = STOPBITS_1;

            return sio;
        }
        
        /// <summary>
        /// Every entry maps a code to itself except the last, which maps 0xffff to 0xff.
        /// KdfHelper.BuildCodeTable turns the array into the byte form returned here.
        /// </summary>
        public override byte[] GetTkdCode()
        {
            AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry[] codeTable =
            {
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 0, InternCode = 0 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 1, InternCode = 1 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 3, InternCode = 3 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 4, InternCode = 4 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 19, InternCode = 19 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 37, InternCode = 37 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 47, InternCode = 47 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 48, InternCode = 48 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 93, InternCode = 93 },
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry { ExternCode = 0xffff, InternCode = 0xff }
            };

            return AlneZo.KdfInterpreter.KdfHelper.BuildCodeTable(codeTable);
        }

        /// <summary>
        /// The array order is kept in the returned list, which is new on each call.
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
                EventCodes.Informationen
            };

            return new List<EventCodes>(supportedEventCodes);
        }

        /// <summary>
        /// Returns a new list in array order. The list is much wider than the Integral and NSC
        /// lists and is the only one of the three with entries such as DEV_PAGER or DEV_MODBUS.
        /// </summary>
        public override List<DeviceType> GetSupportedDeviceTypes()
        {
            DeviceType[] supportedDeviceTypes =
            {
                    DeviceType.DEV_UE,
                    DeviceType.DEV_AK,
                    DeviceType.DEV_LOOP,
                    DeviceType.DEV_EARTH,
                    DeviceType.DEV_NETZ,
                    DeviceType.DEV_AKKU,
                    DeviceType.DEV_COM,
                    DeviceType.DEV_SYS,
                    DeviceType.DEV_UE_F,
                    DeviceType.DEV_AK_F,
                    DeviceType.DEV_IN,
                    DeviceType.DEV_OUT,
                    DeviceType.DEV_AE,
                    DeviceType.DEV_NETW,
                    DeviceType.DEV_FSD,
                    DeviceType.DEV_UE_T,
                    DeviceType.DEV_ERKUND,
                    DeviceType.DEV_SI,
                    DeviceType.DEV_SERIF,
                    DeviceType.DEV_PARIF,
                    DeviceType.DEV_BFST,
                    DeviceType.DEV_LOESCH,
                    DeviceType.DEV_NETD,
                    DeviceType.DEV_COPRO,
                    DeviceType.DEV_SYLELIA,
                    DeviceType.DEV_FUSE,
                    DeviceType.DEV_LINE,
                    DeviceType.DEV_OV,
                    DeviceType.DEV_EXT,
                    DeviceType.DEV_ABF,
                    DeviceType.DEV_FBF,
                    DeviceType.DEV_UZ,
                    DeviceType.DEV_FSE,
                    DeviceType.DEV_FSD_EN,
                    DeviceType.DEV_DECKEL,
                    DeviceType.DEV_OUT_A,
                    DeviceType.DEV_BLITZL,
                    DeviceType.DEV_SUMMER,
                    DeviceType.DEV_CTRL,
                    DeviceType.DEV_ALORG,
                    DeviceType.DEV_LPT,
                    DeviceType.DEV_LB,
                    DeviceType.DEV_TUER,
                    DeviceType.DEV_USER,
                    DeviceType.DEV_MEM,
                    DeviceType.DEV_SPRK,
                    DeviceType.DEV_MODUL,
                    DeviceType.DEV_MELD,
                    DeviceType.DEV_GRP,
                    DeviceType.DEV_P_IN,
                    DeviceType.DEV_BEREICH,
                    DeviceType.DEV_ADR32,
                    DeviceType.DEV_ADR16,
                    DeviceType.DEV_LOGO,
                    DeviceType.DEV_GRPMELD,
                    DeviceType.DEV_PROTOCOL,
                    DeviceType.DEV_MB_IN,
                    DeviceType.DEV_MB_OUT,
                    DeviceType.DEV_MB,
                    DeviceType.DEV_LI,
                    DeviceType.DEV_PSB,
                    DeviceType.DEV_UEF,
                    DeviceType.DEV_FM,
                    DeviceType.DEV_RAL,
                    DeviceType.DEV_NETZAKKU,
                    DeviceType.DEV_BSE,
                    DeviceType.DEV_BPA,
                    DeviceType.DEV_SE,
                    DeviceType.DEV_RS_OUT,
                    DeviceType.DEV_AREA,
                    DeviceType.DEV_PAGER,
                    DeviceType.DEV_RTC,
                    DeviceType.DEV_HZ,
                    DeviceType.DEV_ZR,
                    DeviceType.DEV_MONITOR,
                    DeviceType.DEV_DISPLAY,
                    DeviceType.DEV_RAUCH,
                    DeviceType.DEV_FBFTAST,
                    DeviceType.DEV_COM_EDP,
                    DeviceType.DEV_PRLTG,
                    DeviceType.DEV_REV,
                    DeviceType.DEV_BMZ,
                    DeviceType.DEV_AK_DBM,
                    DeviceType.DEV_RS232,
                    DeviceType.DEV_CYNETO,
                    DeviceType.DEV_CPU,
                    DeviceType.DEV_BATTERY,
                    DeviceType.DEV_RELAY,
                    DeviceType.DEV_HARDWARE,
                    DeviceType.DEV_SOFTWARE,
                    DeviceType.DEV_ADC,
                    DeviceType.DEV_WEB,
                    DeviceType.DEV_TEL,
                    DeviceType.DEV_MODBUS,
                    DeviceType.DEV_SST
            };

            return new List<DeviceType>(supportedDeviceTypes);
        }
    }
}
