/*
 * Supplies the EDP-specific configuration. The general block takes the base defaults with
 * protocol, a 19200-baud 8-bit no-parity two-stop line and IMT address 0 overridden, and the panel
 * serial block repeats that line setup. Fixed lists name the supported device types and the extra
 * text importers offered.
 */
using System.Collections.Generic;
using AlneZo.DataClasses;
using static IntelHexComm.Structures.Kdf;
using AlneZo.TextImport;
using AlneZo.Support;

namespace AlneZo.Protocol
{
    public class EdpDataProvider : ProtocolSpecificDataProvider
    {
        #region ProtocolSpecificDataProvider Members



        public EdpDataProvider()
        {

        }

        public override byte[] GetTkdAllgemein()
        {

            // Round-trips the base buffer through the struct so untouched fields keep their base
            // values; unlike the Bosch provider, Sys is left as the base supplies it.
            TKDAllgemein TKD = Sylelia.Utils.buffer_to_struct<IntelHexComm.Structures.Kdf.TKDAllgemein>(base.GetTkdAllgemein());
            
            TKD.Protocol = 0x2a;
            TKD.SIObaud = 19200;
            TKD.SIOparity = (byte)SioParity.Bits8NoPar2stop;
            TKD.IMTAddress = 0;
            return Sylelia.Utils.struct_to_buffer(ref TKD);
        }


        public override TKDSio GetBMZSio()
        {

            TKDSio kdfsio = Sylelia.Utils.create_struct<TKDSio>();

            kdfsio.Protokoll = SIOPROT_BMZ; 
            kdfsio.Baud = 19200;
            kdfsio.Paritaet = SIOPARITY_NONE;
            kdfsio.DatenBits = 8;
            kdfsio.StopBits = STOPBITS_2;

            return kdfsio;

        }


        public override bool ProtocolNeedsTextWaitTime
        {
            get { return true; }
        }

        public override ushort DefaultTextWaitTime
        {
            get { return 10; }
        }

        public override List<DeviceType> GetSupportedDeviceTypes()
        {
            // Only these device types are returned; a fresh list is built on each call, so callers
            // may change it freely.
            DeviceType[] retarr = new DeviceType[]{
								DeviceType.DEV_GRPMELD,
                                DeviceType.DEV_COM,
								DeviceType.DEV_AE,
                                DeviceType.DEV_PRLTG,
								DeviceType.DEV_BMZ,
								DeviceType.DEV_UE,
								DeviceType.DEV_BEREICH,
								DeviceType.DEV_AK,
								DeviceType.DEV_AK_F,
								DeviceType.DEV_CPU,
								DeviceType.DEV_AKKU,
                                DeviceType.DEV_NETZ_ESSER,
								DeviceType.DEV_EARTH,
            };
            return new List<DeviceType>(retarr);
        }

        public override List<ITextImport> GetAvaliableTextImporter()
        {
            // Keeps the base importers and appends two more after them.
            List<ITextImport> importer = base.GetAvaliableTextImporter();
            importer.Add(new AlneZo.TextImport.PrcTextImporter());
            importer.Add(new AlneZo.TextImport.WinmagTextImporter());
            return importer;
        }

        #endregion
    }
}
