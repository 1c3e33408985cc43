// Stand-in for the programmer hardware: the FPGA with its embedded processor running the serial
// design, and one PIC24F part in the socket. It is not the hardware's code. It keeps the state of
// the processor's registers, its DRAM, Vcc and the part, and answers the driver's
// commands from that state.
using System;

namespace AlgoPhy
{
    public class VhdlMB3_V03Api : FpgaDesign, IAlgoFpgaMB3_V03
    {
        // Register byte offsets, as in AlgoSerialDesignPic24F.MbRegisters.
        private const uint StatusWord = 0x0;
        private const uint Command = 0x4;
        private const uint Data = 0x10;
        private const uint Address = 0x14;
        private const uint ErrorData = 0x1C;
        // Status words of the serial design's start-up handshake (MbRegisters.HS_CODE1, HS_CODE2).
        private const uint HandshakeStarted = 0x120055AA;
        private const uint HandshakeAcknowledged = 0x6700AA55;
        private const uint Acknowledge = 0xF;
        // Where the programming executive's image lies in DRAM, and the size of executive memory.
        private const uint ExecutiveDram = 0x100000;
        private const int ExecutiveSize = 0x1000;

        private readonly int _dutId;
        private readonly uint _deviceId;
        private readonly uint _executiveAppId;
        private readonly byte[] _codeMemory;
        private readonly byte[] _executiveMemory = Blank(ExecutiveSize);
        private bool _executiveProgrammed;

        private readonly uint[] _registers = new uint[0x20];
        private readonly byte[] _dram = new byte[0x200000];
        private byte[] _hostDma = new byte[0];
        private byte[] _readDma = new byte[0];
        private bool _running;

        private bool _vcc;

        /// <summary>
        /// The programmer of DUT dutId with a part of device ID deviceId (0: empty socket) whose
        /// programming executive reports executiveAppId. codeMemory is the part's code memory in
        /// the image layout (4 bytes a word); the part's commands change it in place.
        /// </summary>
        public VhdlMB3_V03Api(int dutId, uint deviceId, uint executiveAppId, byte[] codeMemory)
        {
            _dutId = dutId;
            _deviceId = deviceId;
            _executiveAppId = executiveAppId;
            _codeMemory = codeMemory;
        }

        /// <summary>
        /// Blank memory in the image layout: FF FF FF 00 a word.
        /// </summary>
        public static byte[] Blank(int length)
        {
            var memory = new byte[length];
            Erase(memory);
            return memory;
        }

        private static void Erase(byte[] memory)
        {
            for (int i = 0; i < memory.Length; i++)
            {
                memory[i] = (byte)(i % 4 == 3 ? 0x00 : 0xFF);
            }
        }

        /// <summary>
        /// The part answers only while it is in the socket and Vcc is on.
        /// </summary>
        private bool PartAnswers => _deviceId != 0 && _vcc;

        public int DutId() => _dutId;

        public uint MBReadMemory(uint address, bool extra = false)
        {
            return _registers[address / 4];
        }

        /// <summary>
        /// A value written to the command register runs at once on a started processor: the command
        /// register then reads 0 and the status word 0 (done) or 1 (failed).
        /// </summary>
        public void MBWriteMemory(uint data, uint address, bool extra = false)
        {
            _registers[address / 4] = data;
            if (address != Command || !_running)
            {
                return;
            }

            if (data == Acknowledge)
            {
                _registers[StatusWord / 4] = HandshakeAcknowledged;
            }
            else
            {
                _registers[StatusWord / 4] = Execute(data) ? 0u : 1u;
            }
            _registers[Command / 4] = 0;
        }

        public void LoadProgram(byte[] byteCode)
        {
            _running = byteCode != null && byteCode.Length > 0;
            Array.Clear(_registers);
            if (_running)
            {
                _registers[StatusWord / 4] = HandshakeStarted;
            }
            Logger.Info($"DUT{_dutId} - Embedded processor {(_running ? "started" : "not started")}");
        }

        private bool Execute(uint command)
        {
            if (command == 0x1) // INIT
            {
                return true;
            }
            if (!PartAnswers)
            {
                _registers[Data / 4] = 0;
                return false;
            }

            uint address = _registers[Address / 4];
            int length = (int)_registers[Data / 4] * 8;
            switch (command)
            {
                case 0x2: // SELECT_ICSP_MODE
                    return true;
                case 0x3: // READ_ONE_COMMAND_WORD
                    _registers[Data / 4] = _deviceId;
                    return true;
                case 0x4: // CHIP_ERASE
                    Erase(_codeMemory);
                    return true;
                case 0x5: // ERASE_EXEC_CODE
                    Erase(_executiveMemory);
                    _executiveProgrammed = false;
                    return true;
                case 0x6: // PROG_EXEC_CODE
                    Array.Copy(_dram, ExecutiveDram, _executiveMemory, 0, ExecutiveSize);
                    _executiveProgrammed = true;
                    return true;
                case 0x7: // READ_EXEC_ID_ICSP
                case 0xA: // VERIFY_EXEC_ID_EICSP
                    _registers[Data / 4] = _executiveProgrammed ? _executiveAppId : 0;
                    return true;
                case 0x8: // VERIFY_EXEC_CODE
                    return Compare(_dram, (int)ExecutiveDram, _executiveMemory, 0, ExecutiveSize, 1);
                case 0x9: // SANITY_CHECK
                    _registers[Data / 4] = 0x10000002;
                    return _executiveProgrammed;
                case 0xB: // READ_CODE_MEM_DMA, address in half bytes
                    _readDma = new byte[0];
                    if (!InCodeMemory(address * 2L, length))
                    {
                        return false;
                    }
                    _readDma = new byte[length];
                    Array.Copy(_codeMemory, address * 2L, _readDma, 0, length);
                    return true;
                case 0xC: // PROG_CODE_MEM_DMA, address in bytes
                    if (!InCodeMemory(address, length) || length > _hostDma.Length)
                    {
                        return false;
                    }
                    Array.Copy(_hostDma, 0, _codeMemory, address, length);
                    return true;
                case 0xD: // VERIFY_CODE_MEM_DMA, address in half bytes
                    if (!InCodeMemory(address * 2L, length) || length > _hostDma.Length)
                    {
                        return false;
                    }
                    return Compare(_hostDma, 0, _codeMemory, (int)address * 2, length, 2);
                case 0xD1: // DEBUG_READ_EXEC
                    Array.Copy(_executiveMemory, 0, _dram, ExecutiveDram, ExecutiveSize);
                    return true;
                default:
                    return false;
            }
        }

        private bool InCodeMemory(long offset, int length)
        {
            return offset + length <= _codeMemory.Length;
        }

        /// <summary>
        /// Compares word by word; at the first difference MB_ADDRESS gets the word's byte offset in
        /// actual divided by addressUnit, MB_DATA the expected and MB_ERROR_DATA the actual word.
        /// </summary>
        private bool Compare(byte[] expected, int expectedOffset, byte[] actual, int actualOffset, int length, int addressUnit)
        {
            for (int i = 0; i < length; i += 4)
            {
                uint expectedWord = BitConverter.ToUInt32(expected, expectedOffset + i);
                uint actualWord = BitConverter.ToUInt32(actual, actualOffset + i);
                if (expectedWord != actualWord)
                {
                    _registers[Address / 4] = (uint)((actualOffset + i) / addressUnit);
                    _registers[Data / 4] = expectedWord;
                    _registers[ErrorData / 4] = actualWord;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The host's DMA of a slice to the programmer, done before each program or verify slice.
        /// </summary>
        public void HostDmaTransfer(byte[] slice)
        {
            _hostDma = slice;
        }

        /// <summary>
        /// Hands the bytes of the last code-memory read to the host.
        /// </summary>
        public void StartReadDmaTransfer(byte[] data, int length)
        {
            Array.Copy(_readDma, data, Math.Min(length, _readDma.Length));
        }

        public void MBWriteDRAM(byte[] data, uint address)
        {
            Array.Copy(data, 0, _dram, address, data.Length);
        }

        public byte[] MBReadDRAM(uint address, uint length)
        {
            var data = new byte[length];
            Array.Copy(_dram, address, data, 0, length);
            return data;
        }

        public void SetPin(string pin, bool high)
        {
            Logger.Info($"DUT{_dutId} - Pin {pin} {(high ? "high" : "low")}");
        }

        public void VccPowerUp(float voltage) => _vcc = Supply("Vcc", true, voltage);

        public void VioPowerUp(float voltage) => Supply("Vio", true, voltage);

        public void VppPowerUp() => Supply("Vpp", true, 0);

        public void VccPowerDown() => _vcc = Supply("Vcc", false, 0);

        public void VppPowerDown() => Supply("Vpp", false, 0);

        public void VioPowerDown() => Supply("Vio", false, 0);

        private bool Supply(string name, bool on, float voltage)
        {
            Logger.Info($"DUT{_dutId} - {name} {(on ? "on" : "off")}{(voltage > 0 ? $" at {voltage} V" : "")}");
            return on;
        }
    }

    public static class MicroBlazeHandler
    {
        /// <summary>
        /// Loads the program's byte code into the programmer's embedded processor.
        /// </summary>
        public static void LoadByteCode(IMicroBlaze program, IAlgoFpgaMB3_V03 api)
        {
            api.LoadProgram(program.GetByteCode());
        }
    }
}
