/*
 * Supplies this protocol's settings, with more overrides than the other providers. Besides the
 * patched general block, code table and device types, it adds character conversions, a restricted
 * set of event codes and the allowed text placeholders. Each method builds a new array or buffer
 * and turns it into its result, so calls are independent and their order does not matter.
 */
using System.Collections.Generic;
using static IntelHexComm.Structures.Kdf;
using AlneZo.KdfInterpreter;
using AlneZo.DataClasses;
using AlneZo.Support;
using Sylelia;

namespace AlneZo.Protocol
{
    public class NotifierDataProvider : ProtocolSpecificDataProvider
    {
        public override byte[] GetTkdAllgemein()
        {
            TKDAllgemein kdf_allgemein = Utils.buffer_to_struct<TKDAllgemein>(base.GetTkdAllgemein());
            kdf_allgemein.Protocol = 34;
            kdf_allgemein.SIObaud = 9600;
            kdf_allgemein.SIOparity = 110;
            kdf_allgemein.IMTAddress = 1;
            // The OR sets only the bit with value 2 in dummy[3] and keeps its other bits: a base
            // value of 0x05 becomes 0x07, and a value that already has that bit stays unchanged.
            kdf_allgemein.dummy[3] |= 2;
            return Utils.struct_to_buffer(ref kdf_allgemein);
        }

        public override List<CharacterConversion> GetDeviceSpecificCharacterConversions()
        {
            // Each row is one conversion: column 0 is passed to CharacterConversion as a char and
            // column 1 as a byte.
            byte[,] conv_values = new byte[,]{
                {0x81, 0xfc} /* ü */ , { 0x9a, 0xdc } /* Ü */ ,
                {0x94, 0xf6} /* ö */ , { 0x99, 0xd6} /* Ö */ ,
                {0x84, 0xe4} /* ä */ , { 0x8e, 0xc4} /* Ä */ ,
                {0xe1, 0xdf} /* ß */ ,

            };

            List<CharacterConversion> ret = new List<CharacterConversion>();

            // GetLength(0) counts rows, seven here, so adding a row needs no other change. Row
            // {0x81, 0xfc} yields CharacterConversion((char)0x81, 0xfc); the cast to char keeps
            // the same numeric value.
            for (int i = 0; i < conv_values.GetLength(0); i++)
            {
                ret.Add(new CharacterConversion((char)conv_values[i, 0], conv_values[i, 1]));
            }
            return ret;
        }

        public override byte[] GetTkdCode()
        {
            // Here each extern code equals its intern code, for example 0x13 is 19, 0x25 is 37 and
            // 0x2f is 47, unlike the Esser table.
            KdfHelper.CodeTableEntry[] code = new KdfHelper.CodeTableEntry[] { 
			            // STATUS  
			             new KdfHelper.CodeTableEntry{ExternCode = 0x00, InternCode = 0},
			             new KdfHelper.CodeTableEntry{ExternCode = 0x01, InternCode = 1},
			// column 2  
			             new KdfHelper.CodeTableEntry{ExternCode = 0x03, InternCode = 3},
			             new KdfHelper.CodeTableEntry{ExternCode = 0x04, InternCode = 4}, //<Spezial><E><J>
			             new KdfHelper.CodeTableEntry{ExternCode = 0x13, InternCode = 19},
			             new KdfHelper.CodeTableEntry{ExternCode = 0x25, InternCode = 37},
			             new KdfHelper.CodeTableEntry{ExternCode = 0x26, InternCode = 38},
			             new KdfHelper.CodeTableEntry{ExternCode = 0x2f, InternCode = 47},
			             new KdfHelper.CodeTableEntry{ExternCode = 0x30, InternCode = 48},
			
			             new KdfHelper.CodeTableEntry{ExternCode = 0xFFFF, InternCode = 0xFF}
			        };

            return KdfHelper.BuildCodeTable(code);
        }

        public override List<EventCodes> GetSupportedEventCodes()
        {
            EventCodes[] events = new EventCodes[] {  EventCodes.Alle_Ereignisse, 
                                                    EventCodes.AufzeichnungsKontrolle, 
				                                    EventCodes.Störungen, 
				                                    EventCodes.Abschaltungen, 
				                                    EventCodes.TechnischeMeldungen, 
				                                    EventCodes.Voralarme, 
				                                    EventCodes.Aktivierungen 
			                            };
            // A new list is returned on each call, so a caller may change it without affecting
            // later calls.
            return new List<EventCodes>(events);
        }

        public override List<DeviceType> GetSupportedDeviceTypes()
        {
            // This list holds every ICP2 type plus DEV_OUT_A, DEV_RELAY, DEV_LB, DEV_NETW and
            // DEV_MODUL, the longest device list among these providers.
            DeviceType[] ret = new DeviceType[] {  
				DeviceType.DEV_GRPMELD,
                DeviceType.DEV_COM,
                DeviceType.DEV_OUT,
                DeviceType.DEV_OUT_A,
                DeviceType.DEV_RELAY,
                DeviceType.DEV_AE,
                DeviceType.DEV_IN,
                DeviceType.DEV_UE,
                DeviceType.DEV_BFST,
                DeviceType.DEV_LOESCH,
                DeviceType.DEV_LB,
                DeviceType.DEV_AK,
                DeviceType.DEV_AKKU,
                DeviceType.DEV_NETZ,
                DeviceType.DEV_NETW,
                DeviceType.DEV_EARTH,
                DeviceType.DEV_LOOP,
                DeviceType.DEV_MODUL,
			};

            return new List<DeviceType>(ret);
        }


        public override List<Support.Placeholder> GetSupportedTextPlaceholder()
        {
            // Includes None but not EventText, which the Sigmasys list has.
            Support.Placeholder[] ret = new Support.Placeholder[] {
                Support.Placeholder.None,
                Support.Placeholder.AddressText,
                Support.Placeholder.ObjectText,
                Support.Placeholder.ElementText,
                Support.Placeholder.TypeText,
                Support.Placeholder.ParentText,
                Support.Placeholder.EventTime,
                Support.Placeholder.EventDate,
                Support.Placeholder.SystemTime,
                Support.Placeholder.SystemDate,
                Support.Placeholder.HexCode
            };

            return new List<Placeholder>(ret);
        }
    }
}
