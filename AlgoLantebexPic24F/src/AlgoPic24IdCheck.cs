using System;
using System.Collections.ObjectModel;
using AlgoBase;
using AlgoFoundation;
using AlgoPhy;
using AlgoSerialDesignTalnorioPic24F;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoLantebexPic24F
{
    [Serializable]
    public class AlgoPic24IdCheck : IRun
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private readonly VhdlMB3_V03Api _api;
        private bool _enabled;
        private AlgoPic24FParameters _params;

        public AlgoPic24IdCheck(VhdlMB3_V03Api api, AlgoPic24FParameters parameters)
        {
            _api = api;
            _params = parameters;
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            // The ID check always reports true here.
            return true;
        }

        public void Run()
        {
            Logger.Info("Init MicroBlaze");
            // The byte code must be loaded before the handshake, because the handshake polls
            // memory that the byte code writes.
            MicroBlazeHandler.LoadByteCode(_params.AlgoSerialDesignPic24F, _api);

            HandshakeWithMbCodeAtStartup();

            // The result is true on failure, so any true status throws.
            bool status = _params.AlgoSerialDesignPic24F.SetupInterface(1000 * 1000, _params.DataMsbFirst);

            if (status)
            {
                throw new ViperException(ErrorCodes.HARDWARE_ERROR, $"Setup Interface Error - Interface was not initialized correctly - Status: {status:X}");
            }

            status = _params.AlgoSerialDesignPic24F.EnterSelectedIcspMode(_params.IcspKey);

            if (status)
            {
                throw new ViperException(ErrorCodes.HARDWARE_ERROR, $"Enter ICSP Error - Device did not successfully enter ICSP mode - Status: {status:X}");
            }

            // Read chip ID
            status = _params.AlgoSerialDesignPic24F.ReadId(_params.DeviceIdStartAddress, out uint id);

            if (status)
            {
                throw new ViperException(ErrorCodes.READ_ERROR, $"Read Device ID Error - Device ID was not read from device - Status: {status:X}");
            }

            // Only the low 16 bits of the ID are kept, most significant byte first. An ID of
            // 0x1234 gives [0x12, 0x34].
            byte[] idBuf = convertToByteArray(id, 2);

            // If ChipId has more than two entries, idBuf[2] is out of range and throws
            // IndexOutOfRangeException.
            for (int i = 0; i < _params.ChipId.Length; i++)
            {
                if (_params.ChipId[i] != idBuf[i])
                {
                    // The message prints only ChipId[0] and ChipId[1].
                    throw new ViperException(ErrorCodes.DEVICE_ID_ERROR, $"Verify Device ID Error - ID does not match expected value - Expected: 0x{_params.ChipId[0]:X2}{_params.ChipId[1]:X2}, Actual 0x{id:X4}");
                }
            }

            Logger.Info($"ID from device - 0x{id:X4}");
        }

        private void HandshakeWithMbCodeAtStartup()
        {
            Logger.Info("Serial --- Init ByteCode Done.");

            // In order to ensure serial is working properly and the byte code is up and running,
            // the driver will do the hand shake with the MB code.

            uint result = _api.MBReadMemory(AlgoSerialDesignPic24F.MbRegisters.MB_DATA, false);

            // After initialization, the byte code will set the result to 0x120055AA
            for (int i = 0; i < 10; i++)
            {
                // Up to 10 reads with no delay between them. If the value never appears, the check
                // below throws.
                result = _api.MBReadMemory(AlgoSerialDesignPic24F.MbRegisters.MB_STATUS_WORD, false);
                Logger.Info($"Serial --- Check if ByteCode is running 1st HS: 0x{result:X8}");

                if (result == AlgoSerialDesignPic24F.MbRegisters.HS_CODE1)
                {
                    break;
                }
            }

            if (result != AlgoSerialDesignPic24F.MbRegisters.HS_CODE1)
            {
                throw new ViperException(ErrorCodes.HARDWARE_ERROR, "MicroBlaze - ByteCode did not start up");
            }

            // byte code branches based on address. sending ack.
            _api.MBWriteMemory(0xF, AlgoSerialDesignPic24F.MbRegisters.MB_API_COMMAND, false);

            // MB byte code will write 0x6700AA55 when subroutines are done.
            for (int i = 0; i < 10; i++)
            {
                result = _api.MBReadMemory(AlgoSerialDesignPic24F.MbRegisters.MB_STATUS_WORD, false);
                Logger.Info($"Serial --- Check if ByteCode is running 2nd HS: 0x{result:X8}");

                if (result == AlgoSerialDesignPic24F.MbRegisters.HS_CODE2)
                {
                    break;
                }
            }

            // If the 10 reads run out, result still holds the last value, so this fails only when
            // no read matched.
            if (result != AlgoSerialDesignPic24F.MbRegisters.HS_CODE2)
            {
                throw new ViperException(ErrorCodes.HARDWARE_ERROR, "MicroBlaze - ByteCode did not react to initial handshake");
            }

            Logger.Info("Successfully completed handshake");
        }

        /// <summary>
        /// Since the default endian is little, this method will return an array of bytes such that the first byte is the most significant.
        /// </summary>
        /// <param name="value">The value to convert to a big endian byte array</param>
        /// <param name="numOfBytes">The number of bytes to produce</param>
        /// <returns>The big endian representation of the inputted 32 bit value</returns>
        public byte[] convertToByteArray(uint value, int numOfBytes)
        {
            byte[] output = new byte[numOfBytes];

            for (int i = 0; i < numOfBytes; ++i)
            {
                // Bytes are filled from the end of the array, which puts the least significant
                // byte last. Any bits above numOfBytes*8 are dropped.
                output[numOfBytes - (i + 1)] = (byte)(value & 0xFF);
                value = value >> 8;
            }

            return output;
        }

        public bool Optional { get { return false; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public string Name { get { return "ID Check"; } }
        public bool ModifiesDevice { get { return false; } }
        public bool RunSerial { get { return false; } }
        public virtual bool Test(Collection<DriverValidationError> errors) { return false; }
        public byte[] GetData(byte[] dat) { return null; }
        public byte[] PutData(byte[] dat) { return null; }
        public string Get(string msg) { return null; }
        public string Put(string cmd) { return null; }

    }
}
