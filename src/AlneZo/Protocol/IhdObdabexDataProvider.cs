/*
 * Same protocol settings as IhdDataProvider except for speed: both the general block and the
 * serial description use 57600 baud instead of 19200. The code table, event codes and device types
 * are inherited unchanged.
 */
using static IntelHexComm.Structures.Kdf;
using AlneZo.KdfInterpreter;
using AlneZo.Support;
using AlneZo.DataClasses;

namespace AlneZo.Protocol
{
    public class IhdObdabexDataProvider : IhdDataProvider
    {
        public override byte[] GetTkdAllgemein()
        {
            // Here base is IhdDataProvider, so its overrides and cleared Sys are already applied;
            // only SIObaud actually changes.
            TKDAllgemein info = Sylelia.Utils.buffer_to_struct<TKDAllgemein>(base.GetTkdAllgemein());

            info.Protocol = 41;
            info.SIObaud = 57600;
            info.SIOparity = 110;
            info.IMTAddress = 1;

            for (int i = 0; i < info.Sys.Length; i++)
                info.Sys[i] = 0;
            
            return Sylelia.Utils.struct_to_buffer<TKDAllgemein>(ref info);
        }
        
        public override TKDSio GetBMZSio()
        {
            TKDSio sio = Sylelia.Utils.create_struct<TKDSio>();

            sio.Protokoll = SIOPROT_BMZ;
            sio.Baud = 57600;   
            sio.Paritaet = SIOPARITY_NONE;
            sio.DatenBits = 8;
            sio.StopBits = STOPBITS_1;

            return sio;
        }
    }
}
