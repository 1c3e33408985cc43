/*
 * End-to-end tests that call Example.Program.Main with command-line arguments and check its exit
 * code, captured console output and files. Each test instance owns a fresh temporary folder
 * holding chip.bin as the part's memory, plus input images and read results. RunOnPart writes the
 * part's starting memory and adds the chip, executive ID and optional part ID options. One test
 * drives the driver and VhdlMB3_V03Api directly to check that the executive readout ignores DRAM
 * contents.
 */
using System;
using System.IO;
using System.Linq;
using AlgoLantebexPic24F;
using AlgoLantebexPic24F.AlgoPic24FJxxxGA1xx;
using AlgoLantebexPic24F.AlgoPic24FJxxxGA1xx.DebugSupportFiles;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

// The tests capture the console, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlgoPic24F.Tests
{
    /// <summary>
    /// The jobs run end to end through the example host, the driver and the hardware stand-in.
    /// </summary>
    public class ExampleTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own folder, removed
        /// recursively in Dispose.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string PathOf(string name) => Path.Combine(_folder, name);

        private static (int ExitCode, string Output) Run(params string[] args)
        {
            // Console output is process-wide, so the old writer is kept and restored in finally
            // even if Main throws.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                return (Example.Program.Main(args), output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        /// <summary>A full-size image with data in every page and blank config words.</summary>
        private static byte[] Image()
        {
            // Starts from the config words, then the loop rewrites every byte below them: every
            // fourth byte is 0 and the rest take the low byte of i * 7, e.g. i = 1 gives 7, i = 3
            // gives 0, i = 37 gives 259 & 0xFF = 3.
            byte[] image = DriverTests.ImageWithConfigWords(0x7FFF, 0xF7FF, 0xFFFF);
            for (int i = 0; i < DriverTests.FlashBytes - 12; i++)
            {
                image[i] = (byte)(i % 4 == 3 ? 0 : i * 7);
            }
            return image;
        }

        private (int ExitCode, string Output) RunOnPart(string job, string file, byte[] chip, string partId = "1008", string execId = "CB")
        {
            // A null chip writes no chip file; the program test uses this as a blank part.
            if (chip != null)
            {
                File.WriteAllBytes(PathOf("chip.bin"), chip);
            }
            var args = new[] { job, file, "--chip", PathOf("chip.bin"), "--exec-id", execId };
            // A null partId omits --part-id, which the host reports as an empty socket.
            return Run(partId == null ? args : args.Concat(new[] { "--part-id", partId }).ToArray());
        }

        [Fact]
        public void ProgramWritesTheImageIntoABlankPart()
        {
            File.WriteAllBytes(PathOf("image.bin"), Image());

            var (exitCode, output) = RunOnPart("program", PathOf("image.bin"), null);

            Assert.Equal(0, exitCode);
            Assert.EndsWith("program: passed" + Environment.NewLine, output);
            // After programming, the chip file holds exactly the image.
            Assert.Equal(Image(), File.ReadAllBytes(PathOf("chip.bin")));
        }

        [Fact]
        public void VerifyPassesOnTheSameImageAndNamesTheFirstDifference()
        {
            byte[] image = Image();
            File.WriteAllBytes(PathOf("image.bin"), image);
            Assert.Equal(0, RunOnPart("verify", PathOf("image.bin"), image).ExitCode);

            // Flips bits in byte 0x101, inside the word at byte offset 0x100, while the part keeps
            // the original image.
            image[0x101] ^= 0x55;
            File.WriteAllBytes(PathOf("changed.bin"), image);
            var (exitCode, output) = RunOnPart("verify", PathOf("changed.bin"), Image());

            Assert.Equal(1, exitCode);
            Assert.Contains("Verify Memory Error", output);
            // Expected comes from the changed file and Actual from the part; byte offset 0x100 is
            // reported as address 0x80.
            Assert.Contains($"Expected:0x{BitConverter.ToUInt32(image, 0x100):X8}, Actual:0x{BitConverter.ToUInt32(Image(), 0x100):X8}, Address:0x00000080", output);
        }

        [Fact]
        public void ReadGivesBackThePartsMemory()
        {
            // The read command writes the part's whole memory to read.bin.
            var (exitCode, _) = RunOnPart("read", PathOf("read.bin"), Image());

            Assert.Equal(0, exitCode);
            Assert.Equal(Image(), File.ReadAllBytes(PathOf("read.bin")));
        }

        [Fact]
        public void IdCheckRefusesAnotherPartAndAnEmptySocket()
        {
            // A part ID other than 1008 fails the device ID check.
            var (exitCode, output) = RunOnPart("read", PathOf("read.bin"), Image(), partId: "1234");
            Assert.Equal(1, exitCode);
            Assert.Contains("Verify Device ID Error", output);

            (exitCode, output) = RunOnPart("read", PathOf("read.bin"), Image(), partId: null);
            // With no part ID, entering ICSP fails and no output file is created.
            Assert.Equal(1, exitCode);
            Assert.Contains("Enter ICSP Error", output);
            Assert.False(File.Exists(PathOf("read.bin")));
        }

        [Fact]
        public void SocketTestFindsThePart()
        {
            // Without --part-id the socket test reports an empty socket.
            Assert.Contains("socket: empty", Run("socket").Output);
            Assert.Contains("socket: part present", Run("socket", "--part-id", "1008").Output);
        }

        [Fact]
        public void ProgrammingExecutiveChecksItsApplicationId()
        {
            // The part answers with executive ID CC instead of the default CB, so the executive's
            // application ID check fails.
            var (exitCode, output) = RunOnPart("read", PathOf("read.bin"), Image(), execId: "CC");

            Assert.Equal(1, exitCode);
            Assert.Contains("Verify ID Error - Executive memory application id does not match", output);
        }

        [Fact]
        public void ExecutiveReadoutKeepsTheExecutiveMemory()
        {
            // Builds the API directly with DUT 1, part ID 0x1008, executive ID 0xCB and blank
            // memory the size of a full flash image.
            var api = new VhdlMB3_V03Api(1, 0x1008, 0xCB, VhdlMB3_V03Api.Blank(DriverTests.FlashBytes));
            var driver = new AlgoPic24FJxxxGA1xx { DutId = 1, FpgaApi = api };
            driver.Init();
            // Power up first, then run each step of the read queue in order, as Main would.
            driver.PowerUp.Run();
            foreach (DriverOperation operation in driver.ConstructOperationQueue(ExecutionFlowType.Read, null))
            {
                operation.Operation.Run();
            }
            // The readout must come from executive memory, not from the image left in DRAM.
            api.MBWriteDRAM(new byte[0x1000], 0x100000);
            // The readout is created only after DRAM was overwritten, so a matching buffer proves
            // it came from executive memory.
            var readout = new ExecProgramReadout(api, driver.AlgoPic24FParameters);
            readout.Run();

            // The reference executive code must match the start of the 0x1000-byte readout.
            byte[] executive = new AlgoPic24FProgramExec(api, driver.AlgoPic24FParameters, AlgoPic24FProgramExec.ExecCode.RIPE_01b_000028).buffer;
            Assert.Equal(0x1000, readout.buffer.Length);
            Assert.Equal(executive, readout.buffer.Take(executive.Length));
        }

        [Fact]
        public void InfoAndChecksumPrintTheirResults()
        {
            // info needs no part or files and prints the device name, driver ID, a JSON resource
            // entry and the config word descriptions.
            var (exitCode, output) = Run("info");
            Assert.Equal(0, exitCode);
            Assert.Contains("PIC24FJ128GA106-I/PT", output);
            Assert.Contains("DriverId: 0xDCB100000100", output);
            Assert.Contains("{\"Count\":1,\"Resource\":{}}", output);
            Assert.Contains("Configuration Word 3:", output);

            // The checksum command gives the same 0461 as the driver test for the same image.
            File.WriteAllBytes(PathOf("image.bin"), DriverTests.ChecksumImage());
            Assert.Contains("PIC24 Checksum: 0461", Run("checksum", PathOf("image.bin")).Output);
        }
    }
}
