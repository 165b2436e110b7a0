/*
 * Supplies this protocol's settings by overriding the base provider. The general block is read
 * from the base buffer with four fields replaced, and the serial-port struct is built from
 * scratch. It also gives an extern-to-intern code table, the allowed device types, and the base
 * text importers plus two more. Each method builds its result anew, so calls share no state and
 * their order does not matter.
 */
using System.Collections.Generic;
using AlneZo.DataClasses;
using AlneZo.KdfInterpreter;
using AlneZo.TextImport;
using static IntelHexComm.Structures.Kdf;
using Sylelia;

namespace AlneZo.Protocol
{
    public class EsserDataProvider : ProtocolSpecificDataProvider
    {
        public override byte[] GetTkdAllgemein()
        {
            // Starting from the base buffer keeps every field not set below at its base value;
            // changes reach the caller only through the re-serialized buffer.
            TKDAllgemein kdf_allgemein = Utils.buffer_to_struct<TKDAllgemein>(base.GetTkdAllgemein());
            kdf_allgemein.Protocol = 0;
            kdf_allgemein.SIObaud = 600;
            kdf_allgemein.SIOparity = 111;
            kdf_allgemein.IMTAddress = 1;
            return Utils.struct_to_buffer(ref kdf_allgemein);
        }
 
        public override TKDSio GetBMZSio()
        {
            // Built from a fresh struct, not from the base, so unassigned fields keep their
            // create_struct defaults; 600 baud matches SIObaud in GetTkdAllgemein.
            TKDSio sio = Utils.create_struct<TKDSio>();
            sio.Protokoll = SIOPROT_BMZ;
            sio.Baud = 600;
            sio.Paritaet = SIOPARITY_ODD;
            sio.DatenBits = 8;
            sio.StopBits = STOPBITS_1;
            return sio;
        }

        public override byte[] GetTkdCode()
        {
            // Several extern codes share one intern code: 4, 200 and 12 all map to 1, and 52, 88
            // and 68 map to 19. The table ends with the 0xFFFF/0xFF entry, like the other code
            // tables here.
            KdfHelper.CodeTableEntry[] code = new KdfHelper.CodeTableEntry[] { 
			            // HEADER   
			             new KdfHelper.CodeTableEntry{ExternCode = 40, InternCode = 0},
                        // STATUS  
			             new KdfHelper.CodeTableEntry{ExternCode = 4, InternCode = 1},
			             new KdfHelper.CodeTableEntry{ExternCode = 200, InternCode = 1},
			             new KdfHelper.CodeTableEntry{ExternCode = 12, InternCode = 1},
			// column 2  
			             new KdfHelper.CodeTableEntry{ExternCode = 52, InternCode = 19},
			             new KdfHelper.CodeTableEntry{ExternCode = 88, InternCode = 19},
			             new KdfHelper.CodeTableEntry{ExternCode = 68, InternCode = 19},
			// column3   
			             new KdfHelper.CodeTableEntry{ExternCode = 56, InternCode = 37},
			// column4   
			             new KdfHelper.CodeTableEntry{ExternCode = 76, InternCode = 47},
			
			             new KdfHelper.CodeTableEntry{ExternCode = 0xFFFF, InternCode = 0xFF}
			        };

            return KdfHelper.BuildCodeTable(code);
        }

        public override List<DeviceType> GetSupportedDeviceTypes()
        {
            DeviceType[] ret = new DeviceType[] { 
		                    DeviceType.DEV_GRPMELD,
				            DeviceType.DEV_COM,
				            DeviceType.DEV_AE,
				            DeviceType.DEV_UE_ESSER,
				            DeviceType.DEV_NETZ_ESSER,
			               };

            return new List<DeviceType>(ret);
        }

        public override List<TextImport.ITextImport> GetAvaliableTextImporter()
        {
            // The base importers come first, followed by PrcTextImporter and then
            // WinmagTextImporter.
            List<ITextImport> ret = base.GetAvaliableTextImporter();
            ret.Add(new PrcTextImporter());
            ret.Add(new WinmagTextImporter());
            return ret;
        }
    }
}
