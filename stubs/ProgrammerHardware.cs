// Stand-in for the programmer hardware: the FPGA's embedded-processor interface. It is not the
// hardware's code; it holds only the members that the driver calls.
using System;

namespace AlgoPhy
{
    public class VhdlMB3_V03Api : FpgaDesign, IAlgoFpgaMB3_V03
    {
        public uint MBReadMemory(uint address, bool extra = false) => throw new NotImplementedException();
        public void MBWriteMemory(uint data, uint address, bool extra = false) => throw new NotImplementedException();
        public int DutId() => throw new NotImplementedException();
        public void StartReadDmaTransfer(byte[] data, int length) => throw new NotImplementedException();
        public void MBWriteDRAM(byte[] data, uint address) => throw new NotImplementedException();
        public byte[] MBReadDRAM(uint address, uint length) => throw new NotImplementedException();
        public void SetPin(string pin, bool high) => throw new NotImplementedException();
        public void VccPowerUp(float voltage) => throw new NotImplementedException();
        public void VioPowerUp(float voltage) => throw new NotImplementedException();
        public void VppPowerUp() => throw new NotImplementedException();
        public void VccPowerDown() => throw new NotImplementedException();
        public void VppPowerDown() => throw new NotImplementedException();
        public void VioPowerDown() => throw new NotImplementedException();
    }

    public static class MicroBlazeHandler
    {
        public static void LoadByteCode(IMicroBlaze program, IAlgoFpgaMB3_V03 api) => throw new NotImplementedException();
    }
}
