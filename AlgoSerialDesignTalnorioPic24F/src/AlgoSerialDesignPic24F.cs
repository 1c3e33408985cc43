/*
 * Drives a MicroBlaze-hosted serial programmer for PIC24F targets through a shared register block,
 * reached with _api.MBWriteMemory and MBReadMemory. Each operation writes its parameters (address,
 * data, speed, key) to MbRegisters offsets, then writes an MbCommands code to MB_API_COMMAND. Most
 * operations then block in WaitCommandExecution, which waits for the command register to clear and
 * then for the status word to settle. Program and verify DMA only issue their command and return,
 * so the caller polls WaitForDmaOperation for the outcome. Read DMA starts the host-side transfer
 * into the caller's buffer and then waits on its own.
 */
using System;
using DataIO.Logger;
using AlgoPhy;
using System.Threading;
using AlgoBase;

namespace AlgoSerialDesignTalnorioPic24F
{
    public class AlgoSerialDesignPic24F : IMicroBlaze
    {
        /// <summary>
        /// Keeps the API handle and picks the embedded program image from resources by selection.
        /// Any value outside the two named ones falls back to the VitisSerialDesignPic24 image.
        /// </summary>
        public AlgoSerialDesignPic24F(VhdlMB3_V03Api api, ByteCodeSelection selection=ByteCodeSelection.VitisSerialDesignPic24)
        {
            _api = api;
            switch (selection)
            {
                    case ByteCodeSelection.VitisSerialDesignPic24:
                    mbProgram = Properties.Resources.VitisSerialDesignPic24;
                    break;
                    case ByteCodeSelection.VitisSerialDesignPic24FJGA1:
                    mbProgram = Properties.Resources.VitisSerialDesignPic24FJGA1;
                    break;
                default:
                    mbProgram = Properties.Resources.VitisSerialDesignPic24;
                    break;
            }
        }

        public byte[] GetByteCode()
        {
            return Properties.Resources.VitisSerialDesignPic24FJGA1;
        }

        public enum ByteCodeSelection
        {
            VitisSerialDesignPic24,
            VitisSerialDesignPic24FJGA1
        }

        /// <summary>
        /// Byte offsets of 32-bit words in the MicroBlaze shared memory, spaced by 4. MB_DATA,
        /// MB_ADDRESS and MB_ERROR_DATA are reused across commands. After a verify error, for
        /// example, they hold the expected value, the failing address and the actual value.
        /// </summary>
        public class MbRegisters
        {
            public const UInt32 MB_STATUS_WORD = 0x0;
            public const UInt32 MB_API_COMMAND = 0x4;

            public const UInt32 MB_DEVICE_SPEED_HERTZ = 0x8;
            public const UInt32 MB_DATA_MSB_FIRST = 0xC;

            public const UInt32 MB_DATA = 0x10;
            public const UInt32 MB_ADDRESS = 0x14;

            public const UInt32 MB_RECOVER_FROM_RESET = 0x18;
            public const UInt32 MB_ERROR_DATA = 0x1C;
            public const UInt32 MB_FLASH_CONFIG_ONE = 0x20;
            public const UInt32 MB_FLASH_CONFIG_TWO = 0x24;
            public const UInt32 MB_FLASH_CONFIG_THREE = 0x28;
            public const UInt32 MB_FLASH_CONFIG_FOUR = 0x2C;
            public const UInt32 MB_READ_DATA_ONE = 0x50;
            public const UInt32 MB_READ_DATA_TWO = 0x54;
            public const UInt32 HS_CODE1 = 0x120055AA;
            public const UInt32 HS_CODE2 = 0x6700AA55;
        }
        /// <summary>
        /// Command codes written to MB_API_COMMAND. WaitCommandExecution treats a read-back of 0 as
        /// the command having been taken, so a code of 0 could not be told apart from an accepted
        /// command.
        /// </summary>
        private class MbCommands
        {
            public const UInt32 INIT = 0x0000_0001;
            public const UInt32 SELECT_ICSP_MODE = 0x0000_0002;
            public const UInt32 READ_ONE_COMMAND_WORD = 0x0000_0003;
            public const UInt32 CHIP_ERASE = 0x0000_0004;
            public const UInt32 ERASE_EXEC_CODE = 0x0000_0005;

            public const UInt32 PROG_EXEC_CODE = 0x0000_0006;
            public const UInt32 READ_EXEC_ID_ICSP = 0x0000_0007;
            public const UInt32 VERIFY_EXEC_CODE = 0x0000_0008;
            public const UInt32 SANITY_CHECK = 0x0000_0009;
            public const UInt32 VERIFY_EXEC_ID_EICSP = 0x0000_000A;
            public const UInt32 READ_CODE_MEM_DMA = 0x0000_000B;
            public const UInt32 PROG_CODE_MEM_DMA = 0x0000_000C;
            public const UInt32 VERIFY_CODE_MEM_DMA = 0x0000_000D;

            public const UInt32 DEBUG_READ_EXEC = 0xD1;
        }

        /// <summary>
        /// Speed in hertz and bit order (1 for MSB first, 0 otherwise) are written before the INIT
        /// word, so they are in place when the command is issued. Returns true for any nonzero
        /// final status, including 1 and a timeout value.
        /// </summary>
        public bool SetupInterface(UInt32 deviceSpeed, bool dataMsbFirst)
        {
            Logger.Info("Serial --- Init Interface");
            _api.MBWriteMemory(deviceSpeed, MbRegisters.MB_DEVICE_SPEED_HERTZ);
            _api.MBWriteMemory((UInt32)(dataMsbFirst ? 1 : 0), MbRegisters.MB_DATA_MSB_FIRST);

            _api.MBWriteMemory(MbCommands.INIT, MbRegisters.MB_API_COMMAND);

            UInt32 response = WaitCommandExecution();
            Logger.Info($"Serial --- Init Interface - Status: 0x{response:X}");
           return response != 0;
        }
        /// <summary>
        /// The ICSP key goes into MB_DATA ahead of the command word. As with the other bool methods
        /// here, the result is true whenever the final status is nonzero.
        /// </summary>
        public bool EnterSelectedIcspMode(UInt32 IcspKey)
        {
            _api.MBWriteMemory(IcspKey, MbRegisters.MB_DATA);
            _api.MBWriteMemory(MbCommands.SELECT_ICSP_MODE, MbRegisters.MB_API_COMMAND);

            UInt32 response = WaitCommandExecution();
            Logger.Info($"Serial --- Enter ICSP mode - Status: 0x{response:X}");
            return response != 0;
        }
        public bool ReadId(UInt32 deviceIdAddress, out UInt32 deviceId)
        {
            Logger.Info($"Reading deviceId at 0x{deviceIdAddress:X8}");
            // Address and the recover-from-reset flag (written as 1) are both set before
            // READ_ONE_COMMAND_WORD is issued.
            _api.MBWriteMemory(deviceIdAddress, MbRegisters.MB_ADDRESS);
            _api.MBWriteMemory(0x01, MbRegisters.MB_RECOVER_FROM_RESET);

            _api.MBWriteMemory(MbCommands.READ_ONE_COMMAND_WORD, MbRegisters.MB_API_COMMAND);

            UInt32 response = WaitCommandExecution();
            Logger.Info($"Serial --- Read Device ID - Status: 0x{response:X}");
            // deviceId is read from MB_DATA whatever the status was, so after a nonzero status it
            // holds whatever that register last contained.
            deviceId = _api.MBReadMemory(MbRegisters.MB_DATA, true);
            return response != 0;
        }
        public bool ReadAppId(UInt32 appIdAddress,out UInt32 appId)
        {
            _api.MBWriteMemory(appIdAddress, MbRegisters.MB_ADDRESS);

            _api.MBWriteMemory(MbCommands.READ_EXEC_ID_ICSP, MbRegisters.MB_API_COMMAND);

            UInt32 response = WaitCommandExecution();
            Logger.Info($"Serial --- Read Application ID - Status: 0x{response:X}, DUT: {this._api.DutId()}");
            // MB_DATA is read twice after the wait, once for this log line and once for appId.
            Logger.Info($"DUT: {this._api.DutId()} - ID: 0x{this._api.MBReadMemory(MbRegisters.MB_DATA):X8}");

            appId = _api.MBReadMemory(MbRegisters.MB_DATA);
            return response != 0;
        }
        public bool EraseExecutiveCodeMemory()
        {
            _api.MBWriteMemory(MbCommands.ERASE_EXEC_CODE, MbRegisters.MB_API_COMMAND);
            UInt32 response = WaitCommandExecution();
            Logger.Info($"Serial --- Erase Executive Code Memory - Status: 0x{response:X}");
            return response != 0;
        }
        public bool ChipErase()
        {
            _api.MBWriteMemory(MbCommands.CHIP_ERASE, MbRegisters.MB_API_COMMAND);
            UInt32 response = WaitCommandExecution();
            Logger.Info($"Serial --- Erase Chip --- Status: 0x{response:X}");
            return response != 0;
        }

        public bool ProgramProgrammingExecutive()
        {

            _api.MBWriteMemory(MbCommands.PROG_EXEC_CODE, MbRegisters.MB_API_COMMAND);
            UInt32 response = WaitCommandExecution();
            Logger.Info($"Serial --- Program Programming Executive -  Status: 0x{response:X}");
            return response != 0;
        }
        public bool VerifyProgrammingExecutive()
        {
            _api.MBWriteMemory(MbCommands.VERIFY_EXEC_CODE, MbRegisters.MB_API_COMMAND);
            UInt32 response = WaitCommandExecution();
            Logger.Info($"Serial --- Verify Programming Executive - Status: 0x{response:X}");
            // On status 1 the failing location is logged. MB_ADDRESS holds the address, MB_DATA
            // the expected value and MB_ERROR_DATA the actual value, printed as six hex digits.
            if(response == 0x01)
            {
                Logger.Info($"Address: 0x{_api.MBReadMemory(MbRegisters.MB_ADDRESS):X8} - Expected Value: 0x{_api.MBReadMemory(MbRegisters.MB_DATA):X6}, Actual Value: 0x{_api.MBReadMemory(MbRegisters.MB_ERROR_DATA):X6}");
            }
            return response != 0;

        }
        public bool SanityCheck(out UInt32 sanityValue)
        {
            _api.MBWriteMemory(MbCommands.SANITY_CHECK, MbRegisters.MB_API_COMMAND);
            UInt32 response = WaitCommandExecution();
            if (response == 0x01)
            {
                Logger.Info($"Sanity Check Failed - Value: {response}");
            }
            // The log reads MB_DATA with the extra true argument, while sanityValue comes from a
            // second, plain read. The logged and returned values therefore come from separate
            // reads.
            Logger.Info($"Sanity Check value from device: 0x{_api.MBReadMemory(MbRegisters.MB_DATA, true):X8}");
            sanityValue = _api.MBReadMemory(MbRegisters.MB_DATA);
            Logger.Info($"Sanity Value has been set to: 0x{sanityValue:X8}");
            return response != 0;
        }
        public bool ReadProgExecId(out UInt32 id)
        {
            // Issues VERIFY_EXEC_ID_EICSP. The id is read from MB_DATA regardless of status, and
            // status 1 only adds a log line.
            _api.MBWriteMemory(MbCommands.VERIFY_EXEC_ID_EICSP, MbRegisters.MB_API_COMMAND);
            UInt32 response = WaitCommandExecution();
            if (response == 0x01)
            {
                Logger.Info($"Read Programming Executive Failed - Value: {response}");
            }
            id = _api.MBReadMemory(MbRegisters.MB_DATA);
            Logger.Info($"Executive Id from device: 0x{id:X}");
            return response != 0;
        }


        /// <summary>
        /// Collects the result of a DMA command already issued by StartProgramDma or
        /// StartVerifyDma. It makes up to 1000 status reads 10 ms apart, roughly 10 s in all.
        /// Status 0 gives a pass, and 1 gives a failure carrying the expected value, actual value
        /// and address. Anything else left after the loop is reported as a timeout.
        /// </summary>
        public AlgoPhy.MbApiResponse WaitForDmaOperation(UInt32 address,UInt32 length)
        {

            UInt32 response = 0;
            AlgoPhy.MbApiResponse resp = new MbApiResponse { Fail = true, ResponseString = "DMA Operation in Progress" };
            for (int i = 0; i < 1000; i++)
            {
                response = _api.MBReadMemory(MbRegisters.MB_STATUS_WORD);

                if (response == 0x00)
                {
                    resp.ResponseString = $"pass";
                    resp.Fail = false;
                    break;
                }
                else if (response == 0x01)
                {
                    UInt32 actual = _api.MBReadMemory(MbRegisters.MB_ERROR_DATA);
                    UInt32 expected = _api.MBReadMemory(MbRegisters.MB_DATA);
                    UInt32 addr = _api.MBReadMemory(MbRegisters.MB_ADDRESS);
                    resp.ResponseString = $"DMA Operation Fail - Expected:0x{expected:X8}, Actual:0x{actual:X8}, Address:0x{addr:X8}";
                    resp.Fail = true;
                    break;
                }
                else
                {
                    Thread.Sleep(10);
                }

            }

            // This branch is reached only when all 1000 reads returned a busy value, because the 0
            // and 1 branches break out first and leave response at or below 1.
            if (response > 0x01)
            {
                resp.ResponseString = $"DMA Operation TimeOut Fail - Operation has taken too long";
                resp.Fail = true;
            }
            return resp;
        }
        /// <summary>
        /// Two-phase wait shared by most commands. Phase one reads MB_API_COMMAND up to 100 times,
        /// with no delay, until it reads 0. Phase two reads MB_STATUS_WORD until it is 0 or 1.
        /// </summary>
        private UInt32 WaitCommandExecution()
        {
            UInt32 response = 1;
            for (int i = 0; i < 100; i++)
            {
                response = _api.MBReadMemory(MbRegisters.MB_API_COMMAND);
                if (response == 0x00)
                {
                    break;
                }
            }

            // If the command register never cleared, the last nonzero value read from it is
            // returned at once and the status word is never polled.
            if (response != 0x00) return response;

            for (int i = 0; i < 10000; i++)
            {
                response = _api.MBReadMemory(MbRegisters.MB_STATUS_WORD);

                if (response == 0 || response == 1)
                {
                    break;
                }
                else
                {
                    // The first 1001 reads spin with no delay. From i = 1001 on, each busy read is
                    // followed by a 1 ms sleep, so up to 8999 sleeps, about 9 s, plus read time
                    // can pass before giving up.
                    if (i > 1000)
                    {
                        Thread.Sleep(1);
                    }
                }
            }

            // Yields 0, 1, or on timeout the last busy value. Callers with a switch map that value
            // to their timed-out default branch.
            return response;


        }

        /// <summary>
        /// length is in bytes, and the firmware is given length / 8 packed instructions. For
        /// example, 0x100 bytes gives 0x20. Integer division drops any remainder below 8, while the
        /// host transfer still uses the full length.
        /// </summary>
        public MbApiResponse StartReadDma(UInt32 startAddress, UInt32 length, byte[] data)
        {
            Logger.Info($"Serial ReadFlashDma - Start Address: 0x{startAddress:X8}, Length: 0x{length:X}, Number of Packed Instructions: 0x{length / 8:X}");
            MbApiResponse resp = new MbApiResponse { Fail = true, ResponseString = "Read Flash Memory Operation in Progress" };
            _api.MBWriteMemory(startAddress, MbRegisters.MB_ADDRESS);
            _api.MBWriteMemory(length / 8, MbRegisters.MB_DATA);
            _api.MBWriteMemory(MbCommands.READ_CODE_MEM_DMA, MbRegisters.MB_API_COMMAND);

            // The host transfer into data is started after the command word is written and before
            // the wait begins.
            _api.StartReadDmaTransfer(data, (int)length);  // write DMA transfer control register

            UInt32 response = WaitCommandExecution();
            // 0 means success, 1 means the firmware reported failure, and any other value comes
            // from WaitCommandExecution timing out.
            switch (response)
            {
                case 0:
                    resp.ResponseString = $"Read Flash Memory Operation Completed Successfully";
                    resp.Fail = false;
                    break;
                case 1:
                    resp.ResponseString = $"Read Flash Memory Operation Failed";
                    resp.Fail = true;
                    break;
                default:
                    resp.ResponseString = $"Read Flash Memory Operation Failed - The Operation Timed Out";
                    resp.Fail = true;
                    break;
            }
            return resp;
        }

        /// <summary>
        /// Writes the address, length / 8 and PROG_CODE_MEM_DMA, then returns at once with Fail set
        /// and an in-progress message. The real outcome must be collected with WaitForDmaOperation.
        /// </summary>
        public MbApiResponse StartProgramDma(UInt32 startAddress, UInt32 length)
        {
            Logger.Info($"Start Program Memory DMA - Start Address: 0x{startAddress:X8}, Number of Packed Command Words: 0x{length / 8:X8}");
            MbApiResponse resp = new MbApiResponse();
            resp.Fail = true;
            resp.ResponseString = "Program Flash Memory Operation in Progress";
            _api.MBWriteMemory(startAddress, MbRegisters.MB_ADDRESS);
            _api.MBWriteMemory(length / 8, MbRegisters.MB_DATA);

            _api.MBWriteMemory(MbCommands.PROG_CODE_MEM_DMA, MbRegisters.MB_API_COMMAND);
            return resp;
        }

        /// <summary>
        /// Same sequence as StartProgramDma but with VERIFY_CODE_MEM_DMA, and it returns with Fail
        /// cleared. The verify result, including any mismatch details, comes from
        /// WaitForDmaOperation.
        /// </summary>
        public MbApiResponse StartVerifyDma(UInt32 startAddress, UInt32 length)
        {
            Logger.Info($"Start Verify Memory DMA - Start Address: 0x{startAddress:X8}, Number of Packed Instructions: 0x{length / 8:X8}");
            MbApiResponse resp = new MbApiResponse();
            resp.Fail = false;
            resp.ResponseString = "Program Flash Memory Operation in Progress";
            _api.MBWriteMemory(startAddress, MbRegisters.MB_ADDRESS);
            _api.MBWriteMemory(length / 8, MbRegisters.MB_DATA);

            _api.MBWriteMemory(MbCommands.VERIFY_CODE_MEM_DMA, MbRegisters.MB_API_COMMAND);
            return resp;



        }

        /// <summary>
        /// Issues DEBUG_READ_EXEC with no parameters and maps the wait result the same way
        /// StartReadDma does.
        /// </summary>
        public MbApiResponse DebugReadExec()
        {
            Logger.Info("Running Debug Command: Read Executive Memory");
            MbApiResponse resp = new MbApiResponse { Fail = false, ResponseString = "Running Debug command" };
            _api.MBWriteMemory(MbCommands.DEBUG_READ_EXEC, MbRegisters.MB_API_COMMAND);
            UInt32 response = WaitCommandExecution();
            switch (response)
            {
                case 0:
                    resp.ResponseString = $"Debug Operation Completed Successfully";
                    resp.Fail = false;
                    break;
                case 1:
                    resp.ResponseString = $"Debug Operation Failed";
                    resp.Fail = true;
                    break;
                default:
                    resp.ResponseString = $"Debug Operation Failed - The Operation Timed Out";
                    resp.Fail = true;
                    break;
            }
            return resp;
        }


        /// <summary>
        /// Program image chosen by the constructor's selection.
        /// </summary>
        byte[] mbProgram;
        /// <summary>
        /// Static, so one logger is shared by every instance of the class.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        /// <summary>
        /// Handle used for every register read and write and for the host-side read DMA.
        /// </summary>
        readonly VhdlMB3_V03Api _api;
    }
}
