/*
 * Builds the command records sent to a device. Each Create method picks a CommandCode and packs
 * its arguments into an address and an optional data array for IhexRecord, or wraps raw text in
 * HexLineRecord. Multi-byte values pass through Sylelia.Utils helpers before
 * BitConverter.GetBytes, which writes them in the machine's byte order.
 */
using System;

namespace IntelHexCodec
{
	public class IhexCommandFactory
	{
        #region Public Methods
        public IhexCommandFactory()
        {
        }

        public ICommand CreateSOCCommand()
        {
            return new IhexRecord(0, CommandCode.SOC, null);
        }

        public ICommand CreateEOCCommand()
        {
            return new IhexRecord(0, CommandCode.EOC, null);
        }

        public ICommand CreateReadCommand(uint _address, uint _length)
        {
            // There are eight data bytes: the converted address in 0-3 and the converted length in
            // 4-7.
            byte[] data = new byte[8];
            uint addr = Sylelia.Utils.swap_endian(_address);
            uint len = Sylelia.Utils.swap_endian(_length);

            Buffer.BlockCopy(BitConverter.GetBytes(addr), 0, data, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(len), 0, data, 4, 4);

            return new IhexRecord(0, CommandCode.RECEIVE, data);
        }

        public ICommand CreateWriteCommand(ushort _address, byte[] _data)
        {
            return new IhexRecord(_address, CommandCode.DATA, _data);
        }

        public ICommand CreateEOFCommand()
        {
            return new IhexRecord(0, CommandCode.EOF, null);
        }

        public ICommand CreateJumpCommand(uint _address)
        {
            // There are five data bytes: the converted address in 0-3, followed by a 0 byte.
            byte[] data = new byte[5];

            uint addr = Sylelia.Utils.swap_endian(_address);
            Buffer.BlockCopy(BitConverter.GetBytes(addr), 0, data, 0, 4);
            data[4] = 0;

            return new IhexRecord(0, CommandCode.JUMP, data);
        }

        public ICommand CreateJumpCommand()
        {
            return new IhexRecord(0, CommandCode.JUMP, null);
        }

        public ICommand CreateMemSelectorCommand(DeviceCode _device, MemSelector _memSelector)
        {
            // Device and memory selector travel in the record's address field, combined by
            // make_word, and the record carries no data.
            ushort address = Sylelia.Utils.make_word((byte)_device, (byte)_memSelector);
            return new IhexRecord(address, CommandCode.MEMSEL, null);
        }

        public ICommand CreateBaseAddressCommand(DeviceCode _device, ushort _addressHi)
        {
            ushort address = Sylelia.Utils.make_word((byte)_device, 0);
            ushort baseaddr = Sylelia.Utils.swap_hilo(_addressHi);

            // The two data bytes come from the converted high address, while the device goes in
            // the address field with 0 beside it.
            byte[] data = BitConverter.GetBytes(baseaddr);

            return new IhexRecord(address, CommandCode.BASEADR, data);
        }

        public ICommand CreateClearFlashCommand(DeviceCode _device, MemSelector _memSelector, uint _address)
        {
            ushort address = Sylelia.Utils.make_word((byte)_device, (byte)_memSelector);
            uint addr = Sylelia.Utils.swap_endian(_address);

            // The four data bytes come from the converted address, and device and selector share
            // the address field.
            byte[] data = BitConverter.GetBytes(addr);

            return new IhexRecord(address, CommandCode.CLEARFLASH, data);
        }

        public ICommand CreateReadPtrListCommand()
        {
            return new IhexRecord(0, CommandCode.GETPTRLIST, null);
        }

        public ICommand CreateDeleteKdPointerCommand()
        {
            return new IhexRecord(0, CommandCode.DELETEPTR, null);
        }

        public ICommand CreateHexLineCommand(string _hexLine)
        {
            return new HexLineRecord(_hexLine);
        }
        #endregion
	}
}
