/*
 * Supplies this protocol's settings: it patches the base general block and also clears its Sys
 * array. It reports that the protocol needs a text wait time, with a default of 30000, and lists
 * its device types and text importers. No state is kept between calls.
 */
using System.Collections.Generic;
using AlneZo.DataClasses;
using AlneZo.KdfInterpreter;
using AlneZo.TextImport;
using static IntelHexComm.Structures.Kdf;
using Sylelia;

namespace AlneZo.Protocol
{
    public class ICP2DataProvider : ProtocolSpecificDataProvider
    {
        public override byte[] GetTkdAllgemein()
        {
            TKDAllgemein kdf_allgemein = Utils.buffer_to_struct<TKDAllgemein>(base.GetTkdAllgemein());
            kdf_allgemein.Protocol = 29;
            kdf_allgemein.SIObaud = 9600;
            kdf_allgemein.SIOparity = 110;
            kdf_allgemein.IMTAddress = 1;
            // Zeroes every element of Sys, whatever its length, so no base value survives there;
            // fields left untouched keep their base values.
            for (int i = 0; i < kdf_allgemein.Sys.Length; i++)
            {
                kdf_allgemein.Sys[i] = 0;
            }
            return Utils.struct_to_buffer(ref kdf_allgemein);
        }

        /// <summary>
        /// The constant 30000 fits in a ushort, whose maximum is 65535; it is paired with
        /// ProtocolNeedsTextWaitTime returning true.
        /// </summary>
        public override ushort DefaultTextWaitTime
        {
            get
            {
                return 30000;
            }
        }
        public override bool ProtocolNeedsTextWaitTime
        {
            get
            {
                return true;
            }
        }

        public override List<DeviceType> GetSupportedDeviceTypes()
        {
            DeviceType[] ret = new DeviceType[] {  DeviceType.DEV_GRPMELD,
				                    DeviceType.DEV_COM,
				                    DeviceType.DEV_OUT,
				                    DeviceType.DEV_AE,
				                    DeviceType.DEV_IN,
				                    DeviceType.DEV_UE,
				                    DeviceType.DEV_BFST,
				                    DeviceType.DEV_LOESCH,
				                    DeviceType.DEV_AK,
				                    DeviceType.DEV_AKKU,
				                    DeviceType.DEV_NETZ,
				                    DeviceType.DEV_EARTH,
				                    DeviceType.DEV_LOOP
			                   };

            return new List<DeviceType>(ret);
        }
        public override List<TextImport.ITextImport> GetAvaliableTextImporter()
        {
            // Appends BoschTextImporter and then PrcTextImporter after whatever the base returns.
            List<ITextImport> ret = base.GetAvaliableTextImporter();
            ret.Add(new BoschTextImporter());
            ret.Add(new PrcTextImporter());
            return ret;
        }
    }
}
