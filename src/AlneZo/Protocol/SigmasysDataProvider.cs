/*
 * Supplies this protocol's settings; having no access modifier, the class is internal to its
 * assembly, unlike the other providers. GetTkdAllgemein and GetBMZSio both set 4800 baud, the
 * first by patching the base buffer and the second from a fresh struct. The remaining methods
 * return fixed lists of placeholders, device types, codes and event codes, each built anew on
 * every call.
 */
using System.Collections.Generic;
using AlneZo.DataClasses;
using AlneZo.KdfInterpreter;
using AlneZo.TextImport;
using static IntelHexComm.Structures.Kdf;
using Sylelia;

namespace AlneZo.Protocol
{
    class SigmasysDataProvider : ProtocolSpecificDataProvider
    {
        public override byte[] GetTkdAllgemein()
        {
            // Only Protocol, SIObaud, SIOparity and IMTAddress are replaced; Sys and dummy keep
            // their base values, unlike in the ICP2 and Notifier overrides.
            TKDAllgemein kdf_allgemein = Utils.buffer_to_struct<TKDAllgemein>(base.GetTkdAllgemein());
            kdf_allgemein.Protocol = 30;
            kdf_allgemein.SIObaud = 4800;
            kdf_allgemein.SIOparity = 101;
            kdf_allgemein.IMTAddress = 1;
            return Utils.struct_to_buffer(ref kdf_allgemein);
        }

        public override TKDSio GetBMZSio()
        {
            // Differs from the Esser version only in baud and parity, using 4800 and
            // SIOPARITY_EVEN; fields not set stay at their create_struct defaults.
            TKDSio sio = Utils.create_struct<TKDSio>();
            sio.Protokoll = SIOPROT_BMZ;
            sio.Baud = 4800;
            sio.Paritaet = SIOPARITY_EVEN;
            sio.DatenBits = 8;
            sio.StopBits = STOPBITS_1;
            return sio;
        }

        public override List<Support.Placeholder> GetSupportedTextPlaceholder()
        {
            // This is the Notifier list plus EventText, placed after ElementText.
            Support.Placeholder[] ret = new Support.Placeholder[] {
                Support.Placeholder.None,
                Support.Placeholder.AddressText,
                Support.Placeholder.ObjectText,
                Support.Placeholder.ElementText,
                Support.Placeholder.EventText,
                Support.Placeholder.TypeText,
                Support.Placeholder.ParentText,
                Support.Placeholder.EventTime,
                Support.Placeholder.EventDate,
                Support.Placeholder.SystemTime,
                Support.Placeholder.SystemDate,
                Support.Placeholder.HexCode
            };
            return new List<Support.Placeholder>(ret);
        }

        public override List<DeviceType> GetSupportedDeviceTypes()
        {
            // Includes DEV_CTRL, DEV_ALORG, DEV_FSD, DEV_SYS and DEV_RAL, which none of the other
            // providers list.
            DeviceType[] ret = new DeviceType[] {  
				DeviceType.DEV_GRPMELD,
                DeviceType.DEV_COM,
                DeviceType.DEV_UE,
                DeviceType.DEV_AK,
                DeviceType.DEV_CTRL,
                DeviceType.DEV_ALORG,
                DeviceType.DEV_BFST,
                DeviceType.DEV_FSD,
                DeviceType.DEV_NETZ,
                DeviceType.DEV_LOOP,
                DeviceType.DEV_EARTH,
                DeviceType.DEV_SYS,
				DeviceType.DEV_RAL,
			};

            return new List<DeviceType>(ret);
        }

        public override byte[] GetTkdCode()
        {
            // Extern and intern codes are numerically equal here as well; 0x49 maps to 73, an
            // entry the other tables lack.
            KdfHelper.CodeTableEntry[] code = new KdfHelper.CodeTableEntry[] { 
			            // STATUS  
			             new KdfHelper.CodeTableEntry{ExternCode = 0x00, InternCode = 0},
			             new KdfHelper.CodeTableEntry{ExternCode = 0x01, InternCode = 1},
			// column 2  
			             new KdfHelper.CodeTableEntry{ExternCode = 0x13, InternCode = 19},
			// column3   
			             new KdfHelper.CodeTableEntry{ExternCode = 0x25, InternCode = 37},
			// column4   
			             new KdfHelper.CodeTableEntry{ExternCode = 0x2f, InternCode = 47},
                        // column5   
			             new KdfHelper.CodeTableEntry{ExternCode = 0x49, InternCode = 73},
			
			             new KdfHelper.CodeTableEntry{ExternCode = 0xFFFF, InternCode = 0xFF}
			        };

            return KdfHelper.BuildCodeTable(code);
        }

        public override List<EventCodes> GetSupportedEventCodes()
        {
            // The first six entries match the Notifier list, but this one ends with
            // InspektionsAlarme instead of Aktivierungen.
            EventCodes[] events = new EventCodes[] {  EventCodes.Alle_Ereignisse, 
				                                    EventCodes.AufzeichnungsKontrolle,
				                                    EventCodes.Störungen,
				                                    EventCodes.Abschaltungen, 
				                                    EventCodes.TechnischeMeldungen, 
				                                    EventCodes.Voralarme, 
				                                    EventCodes.InspektionsAlarme
                                                };
            return new List<EventCodes>(events);
        }
	}
}
