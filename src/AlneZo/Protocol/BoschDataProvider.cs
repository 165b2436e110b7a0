/*
 * Supplies the Bosch-specific configuration blocks by taking the base provider's defaults and
 * overriding selected fields. GetTkdAllgemein round-trips the base byte buffer through the
 * TKDAllgemein struct, GetBMZSio builds the panel serial settings from scratch, and GetTkdCode
 * serializes a fixed code table. The list of text importers extends the base list with a Bosch
 * importer.
 */
using System.Collections.Generic;
using AlneZo.TextImport;

namespace AlneZo.Protocol
{
    public class BoschDataProvider : ProtocolSpecificDataProvider
    {

        public BoschDataProvider()
        {
        }

        public override byte[] GetTkdAllgemein()
        {
            // Starting from the base buffer keeps every field this method does not touch at the
            // base provider's value; only protocol, baud, parity, IMT address and Sys are changed
            // below.
            IntelHexComm.Structures.Kdf.TKDAllgemein TKD = Sylelia.Utils.buffer_to_struct<IntelHexComm.Structures.Kdf.TKDAllgemein>(base.GetTkdAllgemein());
            
            TKD.Protocol = 0x21;
            TKD.SIObaud = 9600;
            TKD.SIOparity = (byte)SioParity.Bits7Even;
            TKD.IMTAddress = 0;

            // Every Sys element is cleared, whatever the base provider put there.
            for (int i = 0; i < TKD.Sys.Length; i++)
            {
                TKD.Sys[i] = 0;
            }

            return Sylelia.Utils.struct_to_buffer(ref TKD);
        }

        /// <summary>
        /// Panel-side serial line: 9600 baud, 7 data bits, even parity, one stop bit, matching
        /// the 7-bit even setting of the general block.
        /// </summary>
        public override IntelHexComm.Structures.Kdf.TKDSio GetBMZSio()
        {
            IntelHexComm.Structures.Kdf.TKDSio kdfsio = Sylelia.Utils.create_struct<IntelHexComm.Structures.Kdf.TKDSio>();
            kdfsio.Protokoll = IntelHexComm.Structures.Kdf.SIOPROT_BMZ;
            kdfsio.Baud = 9600;
            kdfsio.Paritaet = IntelHexComm.Structures.Kdf.SIOPARITY_EVEN;
            kdfsio.DatenBits = 7;
            kdfsio.StopBits = IntelHexComm.Structures.Kdf.STOPBITS_1;

            return kdfsio;
        }

        public override byte[] GetTkdCode()
        {
            // Each entry maps an external code to an internal one; all pairs are identical except
            // the last, which pairs 0xFFFF with 0xFF. BuildCodeTable turns the array into the byte
            // form returned.
            AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry[] codetab = new KdfInterpreter.KdfHelper.CodeTableEntry[]
            {
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x0,InternCode=0x0},
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x1,InternCode=0x1},
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x3,InternCode=0x3},
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x13,InternCode=0x13},
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x25,InternCode=0x25},
			    new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0x2F,InternCode=0x2F},
                new AlneZo.KdfInterpreter.KdfHelper.CodeTableEntry(){ExternCode=0xFFFF,InternCode=0xFF}
            };

            return AlneZo.KdfInterpreter.KdfHelper.BuildCodeTable(codetab);
        }

        public override bool ProtocolNeedsTextWaitTime
        {
            get { return true; }
        }

        public override ushort DefaultTextWaitTime
        {
            get { return 30; }
        }

        public override List<AlneZo.TextImport.ITextImport> GetAvaliableTextImporter()
        {
            // Adds to the base list rather than replacing it, so the base importers stay available
            // and the Bosch importer comes after them.
            List<AlneZo.TextImport.ITextImport> importer = base.GetAvaliableTextImporter();

            importer.Add(new AlneZo.TextImport.BoschTextImporter());

            return importer;
        }
    }
}
