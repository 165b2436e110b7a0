/*
 * Supplies the Expert-specific configuration by overriding the base provider. The general block
 * keeps the base defaults except for protocol, a 9600-baud 8-bit no-parity two-stop line and IMT
 * address 1. The other methods return fixed tables: a character conversion list, a code table, and
 * the supported event codes, device types and text placeholders, each built anew per call.
 */
using System.Collections.Generic;

using AlneZo.DataClasses;
using static IntelHexComm.Structures.Kdf;
using AlneZo.Support;

namespace AlneZo.Protocol
{
    public class ExpertDataProvider :  ProtocolSpecificDataProvider
    {
        #region ProtocolSpecificDataProvider Members

        public override byte[] GetTkdAllgemein()
        {
            // Base buffer in, struct edited, buffer out: fields not set here stay at the base
            // values.
            TKDAllgemein TKD = Sylelia.Utils.buffer_to_struct<IntelHexComm.Structures.Kdf.TKDAllgemein>(base.GetTkdAllgemein());

            TKD.Protocol = 0x25;
            TKD.SIObaud = 9600;
            TKD.SIOparity = (byte)SioParity.Bits8NoPar2stop;
            TKD.IMTAddress = 1;
            return Sylelia.Utils.struct_to_buffer(ref TKD);
        }

        public override List<CharacterConversion> GetDeviceSpecificCharacterConversions()
        {
            // Each row is one conversion: column 0 is cast to char as the source character and
            // column 1 is the byte it converts to.
            byte[,] data = new byte[,]
            {
              {129,252},
              {154,220},
              {148,246},
              {153,214},
              {132,228},
              {142,196},
              {225,223}
            };

            List<CharacterConversion> conv = new List<CharacterConversion>();

            // GetLength(0) is the row count, seven here, so seven conversions are produced in
            // table order.
            for (int i = 0; i < data.GetLength(0); i++)
            {
                conv.Add(new CharacterConversion((char)data[i, 0], data[i, 1]));
            }

            return conv;
        }


        public override byte[] GetTkdCode()
        {
            // Same layout as the Bosch table, with two more identity pairs, 0x30 and 0x49; the
            // list still ends with the entry pairing 0xFFFF with 0xFF.
            AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry[] codetab = new KdfInterpreter.KdfHelper.CodeTableEntry[]
            {
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x0,InternCode=0x0}, //'\0',0x0
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x1,InternCode=0x1}, //START_OF_HEADING
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x3,InternCode=0x3}, //END_OF_TEXT 
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x13,InternCode=0x13}, //DEVICE_CTRL3
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x25,InternCode=0x25},
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x2F,InternCode=0x2F}, // /
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x30,InternCode=0x30},
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x49,InternCode=0x49}, // I
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0xFFFF,InternCode=0xFF}
            };

            return AlneZo.KdfInterpreter.KdfHelper.BuildCodeTable(codetab);
        }

        public override List<EventCodes> GetSupportedEventCodes()
        {
            // The order here is the order callers get; the second slot holds default(EventCodes),
            // the enum's zero value.
            var coll = new EventCodes[]{
				EventCodes.Alle_Ereignisse,
				default(EventCodes),
				EventCodes.Störungen,
				EventCodes.Abschaltungen,
				EventCodes.TechnischeMeldungen,
				EventCodes.Voralarme,
				EventCodes.Aktivierungen,
				EventCodes.InspektionsAlarme
			};

            return new List<EventCodes>(coll);
        }

        public override List<DeviceType> GetSupportedDeviceTypes()
        {
						DeviceType[] retarr = new DeviceType[]{
								DeviceType.DEV_GRPMELD,
								DeviceType.DEV_COM,
								DeviceType.DEV_UE,
								DeviceType.DEV_BFST,
								DeviceType.DEV_AK,
								DeviceType.DEV_AKKU,
								DeviceType.DEV_NETZ,
								DeviceType.DEV_EARTH,
								DeviceType.DEV_NETW,
								DeviceType.DEV_LOOP,
								DeviceType.DEV_LOESCH,
					};
						return new List<DeviceType>(retarr);
        }

        public override List<Placeholder> GetSupportedTextPlaceholder()
        {
            // Placeholder.Default comes first, followed by the text, time, date and hex
            // placeholders this provider supports.
            Placeholder[] coll = new Placeholder[]{Placeholder.Default, 
												Placeholder.AddressText,
												Placeholder.ObjectText,
												Placeholder.ElementText,
												Placeholder.EventText,
												Placeholder.TypeText,
												Placeholder.ParentText,
												Placeholder.GrandparentText,
												Placeholder.EventTime,
												Placeholder.EventDate,
												Placeholder.SystemTime,
												Placeholder.SystemDate,
												Placeholder.HexCode,
										  };

            return new List<Placeholder>(coll);
            
        }

        #endregion
    }
}
