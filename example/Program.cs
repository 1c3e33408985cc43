// Example host: does the programmer host's part for one job. It creates the programmer-hardware
// stand-in (stubs/) with a simulated part in its socket, creates the driver, sets DutId and
// FpgaApi, calls Init() and runs the job.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using AlgoLantebexPic24F;
using AlgoLantebexPic24F.AlgoPic24FJxxxGA1xx;
using AlgoPhy;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;
using ViperExceptions;

namespace Example
{
    public static class Program
    {
        private const int DutId = 1;
        // Pages handed to a region operation in one multi-slice.
        private const int PagesPerSlice = 16;

        /// <summary>
        /// Example &lt;job&gt; [file] [--chip FILE] [--part-id HEX] [--exec-id HEX]
        /// </summary>
        public static int Main(string[] args)
        {
            // With no arguments the job is empty and falls through to the usage text, which exits
            // with code 2.
            string job = args.Length > 0 ? args[0] : "";
            // The file is the second argument only when that argument is not an option, so "socket
            // --part-id 1008" runs with no file.
            string file = args.Length > 1 && !args[1].StartsWith("--") ? args[1] : null;
            string chip = Option(args, "--chip");
            // Both ids are hex without a prefix. A missing --part-id gives 0, which the socket
            // test reports as empty and the ID check refuses.
            uint partId = Convert.ToUInt32(Option(args, "--part-id") ?? "0", 16);
            uint execId = Convert.ToUInt32(Option(args, "--exec-id") ?? "0", 16);

            var driver = new AlgoPic24FJxxxGA1xx();
            // A chip file that does not exist yet starts as a blank part of FlashSizeInPages times
            // FlashPageSize bytes.
            byte[] chipMemory = chip != null && File.Exists(chip)
                ? File.ReadAllBytes(chip)
                : VhdlMB3_V03Api.Blank((int)(driver.FlashSizeInPages * driver.FlashPageSize));
            var api = new VhdlMB3_V03Api(DutId, partId, execId, chipMemory);
            driver.DutId = DutId;
            driver.FpgaApi = api;
            driver.Init();

            try
            {
                return Run(job, file, driver, api);
            }
            catch (ViperException e)
            {
                // Only a ViperException becomes exit code 1; any other exception, such as a
                // missing image file, leaves Main.
                Console.WriteLine($"{job}: failed - {e.ErrorCode}: {e.Message}");
                return 1;
            }
            finally
            {
                // Written back even when the job fails, so the next run with the same chip file
                // finds the part as this run left it.
                if (chip != null)
                {
                    File.WriteAllBytes(chip, chipMemory);
                }
            }
        }

        private static string Option(string[] args, string name)
        {
            int index = Array.IndexOf(args, name);
            // Null when the option is absent or is the last argument.
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }

        private static int Run(string job, string file, AlgoPic24FJxxxGA1xx driver, VhdlMB3_V03Api api)
        {
            switch (job)
            {
                case "info":
                    Console.WriteLine($"Driver: {driver.Name}");
                    Console.WriteLine($"Part: {driver.DeviceMenuName}, package {driver.DevicePackage}");
                    Console.WriteLine($"DriverId: 0x{driver.DriverId:X}");
                    Console.WriteLine($"Device info: {driver.CollectDeviceInfo()}");
                    Console.WriteLine(driver.FootNotes);
                    return 0;
                case "checksum":
                    driver.MemoryRanges.Add(new MemoryRange { UserDataStream = File.OpenRead(file) });
                    Console.WriteLine($"{driver.JobChecksumModeName}: {driver.CalculateJobChecksum()}");
                    return 0;
                case "socket":
                    Console.WriteLine(driver.DoEmptySocketTest() ? "socket: empty" : "socket: part present");
                    Console.WriteLine($"continuity test: {driver.DoContinuityTest()}");
                    return 0;
                case "program":
                case "verify":
                case "read":
                    return RunQueue(job, file, driver, api);
                default:
                    Console.WriteLine("usage: Example info | checksum FILE | program FILE | verify FILE | read FILE | socket [--chip FILE] [--part-id HEX] [--exec-id HEX]");
                    return 2;
            }
        }

        private static int RunQueue(string job, string file, AlgoPic24FJxxxGA1xx driver, VhdlMB3_V03Api api)
        {
            bool read = job == "read";
            byte[] image = read ? null : File.ReadAllBytes(file);
            // Only program and verify take an image, and it is validated before the part is
            // powered.
            if (!read)
            {
                // Program puts Chip Erase and Program ahead of Verify in the queue; VerifyOnly
                // leaves Verify alone.
                driver.JobProcessEnum = job == "program" ? JobProgVerifyProcessPic24F.ProgrammingVerify : JobProgVerifyProcessPic24F.VerifyOnly;
                // The config words must be in the special features before Validate, which checks
                // them there.
                FillSpecialFeatures(driver, image);
                var errors = new Collection<DriverValidationError>();
                driver.Validate(ref errors);
                if (errors.Count > 0)
                {
                    foreach (DriverValidationError error in errors)
                    {
                        Console.WriteLine(error.Message);
                    }
                    Console.WriteLine($"{job}: the image is not valid");
                    return 1;
                }
            }

            byte[] readBack = null;
            // Every region takes part; an empty list makes the queue constructor throw.
            int[] regions = Enumerable.Range(0, driver.MemoryRegions.Count).ToArray();
            driver.PowerUp.Run();
            foreach (DriverOperation operation in driver.ConstructOperationQueue(read ? ExecutionFlowType.Read : ExecutionFlowType.Execute, regions))
            {
                // Steps that carry an Operation run as they are; the rest move region data through
                // the host.
                if (operation.Operation != null)
                {
                    operation.Operation.Run();
                    continue;
                }
                foreach (int index in operation.Regions)
                {
                    MemoryRegionV4 region = driver.MemoryRegions[index];
                    if (operation.OperationType == DriverOperationType.Read)
                    {
                        readBack = Produce(region);
                    }
                    else
                    {
                        // The consumer is the one named after the operation type, such as
                        // "Program" or "Verify"; First throws when none matches.
                        Consume(region, region.Operations.OfType<IConsumeDataV3>().First(c => c.Name == operation.OperationType.ToString()), image, api);
                    }
                }
            }
            driver.PowerDown.Run();

            if (read)
            {
                File.WriteAllBytes(file, readBack);
            }
            Console.WriteLine($"{job}: passed");
            return 0;
        }

        /// <summary>
        /// Fills each region's image special features (the configuration words) from the image.
        /// </summary>
        private static void FillSpecialFeatures(AlgoPic24FJxxxGA1xx driver, byte[] image)
        {
            foreach (MemoryRegionV4 region in driver.MemoryRegions)
            {
                // Every ImageSpecialFeature property of the region is filled, whatever its name.
                foreach (var property in region.GetType().GetProperties().Where(p => p.PropertyType == typeof(ImageSpecialFeature)))
                {
                    var feature = (ImageSpecialFeature)property.GetValue(region);
                    // Copies Length bytes from the feature's Address in the image; an image too
                    // short for that makes Array.Copy throw.
                    Array.Copy(image, feature.Address, feature.GetData().Data, 0, feature.Length);
                }
            }
        }

        private static void Consume(MemoryRegionV4 region, IConsumeDataV3 consumer, byte[] image, VhdlMB3_V03Api api)
        {
            consumer.BeginRange(region, 0);
            foreach (MultiSlice slice in Slices(region, consumer.SliceSize, image))
            {
                // For each slice the bytes are transferred first, then BeginWrite and EndWrite run
                // for that same slice.
                api.HostDmaTransfer(slice.Data);
                consumer.BeginWrite(slice);
                consumer.EndWrite(slice);
            }
            consumer.EndRange(null);
        }

        private static byte[] Produce(MemoryRegionV4 region)
        {
            IProduceDataV3 producer = region.Operations.OfType<IProduceDataV3>().First();
            var contents = new byte[region.NumberOfBlocks * region.BlockSize];
            producer.BeginRange(region, 0);
            foreach (MultiSlice slice in Slices(region, producer.SliceSize, null))
            {
                producer.Read(slice);
                // SliceOffset counts pages, so with a slice size of 256 the multi-slice starting
                // at page 16 lands at byte 4096.
                slice.Data.CopyTo(contents, slice.SliceOffset * producer.SliceSize);
            }
            producer.EndRange(null);
            return contents;
        }

        /// <summary>
        /// The region in multi-slices of whole pages, with the image's bytes when there is one.
        /// </summary>
        private static IEnumerable<MultiSlice> Slices(MemoryRegionV4 region, long sliceSize, byte[] image)
        {
            // Whole pages only; the integer division drops a partial last page.
            long pages = region.NumberOfBlocks * region.BlockSize / sliceSize;
            // A region of 40 pages gives multi-slices of 16, 16 and 8 pages, starting at pages 0,
            // 16 and 32.
            for (long first = 0; first < pages; first += PagesPerSlice)
            {
                var data = new byte[Math.Min(PagesPerSlice, pages - first) * sliceSize];
                if (image != null)
                {
                    // The image covers the whole memory map, so the region's bytes start at its
                    // MemoryMapOffset.
                    Array.Copy(image, region.MemoryMapOffset + first * sliceSize, data, 0, data.Length);
                }
                yield return new MultiSlice(first, data.Length / sliceSize, data);
            }
        }

        /// <summary>
        /// SliceOffset is the first page and NumberOfSlices the page count; Length is in bytes.
        /// </summary>
        private class MultiSlice : IMultiSlice
        {
            public MultiSlice(long sliceOffset, long numberOfSlices, byte[] data)
            {
                SliceOffset = sliceOffset;
                NumberOfSlices = numberOfSlices;
                Data = data;
            }

            public long Length => Data.Length;
            public long NumberOfSlices { get; }
            public long SliceOffset { get; }
            public byte[] Data { get; }
        }
    }
}
