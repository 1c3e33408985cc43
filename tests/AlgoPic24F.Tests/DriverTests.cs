/*
 * Unit tests for the PIC24FJxxxGA1xx driver, covering operation queues per flow and job, the job
 * checksum, config-word validation and footnotes. Helpers build a full-flash byte image with the
 * three config words in its last twelve bytes. They copy those words into the config-word features
 * of the driver's program memory region and then call the driver's Validate. Every test gets its
 * own driver from NewDriver, so no state is shared between tests. ExampleTests reuses FlashBytes
 * and both image builders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using AlgoFoundation;
using AlgoLantebexPic24F;
using AlgoLantebexPic24F.AlgoPic24FJxxxGA1xx;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;
using ViperExceptions;
using Xunit;

namespace AlgoPic24F.Tests
{
    public class DriverTests
    {
        /// <summary>
        /// Size of a full flash image in bytes; every config-word offset here is counted back from
        /// it, and ExampleTests sizes its blank part with it.
        /// </summary>
        internal const int FlashBytes = 688 * 256;

        private static AlgoPic24FJxxxGA1xx NewDriver()
        {
            var driver = new AlgoPic24FJxxxGA1xx();
            // Init runs before any test reads queues, regions or footnotes from the driver.
            driver.Init();
            return driver;
        }

        /// <summary>A full-flash image, all zero but for the three config words (word 1 highest).</summary>
        internal static byte[] ImageWithConfigWords(uint word1, uint word2, uint word3)
        {
            var image = new byte[FlashBytes];
            // Word 3 sits lowest at FlashBytes - 12 and word 1 fills the last four bytes;
            // BitConverter writes in the machine's byte order.
            BitConverter.GetBytes(word3).CopyTo(image, FlashBytes - 12);
            BitConverter.GetBytes(word2).CopyTo(image, FlashBytes - 8);
            BitConverter.GetBytes(word1).CopyTo(image, FlashBytes - 4);
            return image;
        }

        private static void Fill(ImageSpecialFeature feature, byte[] image)
        {
            // Copies Length bytes starting at the feature's Address, so Address must be a byte
            // offset into the full image; Array.Copy throws if the image is too short.
            Array.Copy(image, feature.Address, feature.GetData().Data, 0, feature.Length);
        }

        private static Collection<DriverValidationError> Validate(AlgoPic24FJxxxGA1xx driver, byte[] image, out bool result)
        {
            // The cast holds only while this device's ProgramMemory is the three-config-word
            // region; otherwise it throws InvalidCastException.
            var region = (AlgoPic24FProgramMemoryThreeConfig)driver.ProgramMemory;
            Fill(region.ConfigWord1, image);
            Fill(region.ConfigWord2, image);
            Fill(region.ConfigWord3, image);
            var errors = new Collection<DriverValidationError>();
            // As the tests below show, the result is true when Validate recorded an error and
            // false when the words pass.
            result = driver.Validate(ref errors);
            return errors;
        }

        private static string[] Steps(Queue<DriverOperation> queue)
        {
            // Named operations show their Name; unnamed ones show type and regions, e.g.
            // "Program[0]", so whole queues compare as string arrays.
            return queue.Select(o => o.Operation != null ? o.Operation.Name : $"{o.OperationType}[{string.Join(",", o.Regions)}]").ToArray();
        }

        [Fact]
        public void OperationQueueFollowsFlowAndJob()
        {
            var driver = NewDriver();
            // Prefix shared by the verify and read queues; the default program job instead puts
            // Chip Erase right after ID Check.
            string[] start = { "ID Check", "Programming Executive", "Power Down", "Power Up", "Enter Enhanced ICSP" };

            var program = driver.ConstructOperationQueue(ExecutionFlowType.Execute, new[] { 0 });
            Assert.Equal(new[] { "ID Check", "Chip Erase", "Programming Executive", "Power Down", "Power Up", "Enter Enhanced ICSP", "Program[0]", "Verify[0]" }, Steps(program));
            // The step named Chip Erase carries the Erase operation type.
            Assert.Equal(DriverOperationType.Erase, program.ElementAt(1).OperationType);

            // VerifyOnly drops both the erase and the program steps.
            driver.JobProcessEnum = JobProgVerifyProcessPic24F.VerifyOnly;
            Assert.Equal(start.Append("Verify[0]"), Steps(driver.ConstructOperationQueue(ExecutionFlowType.Execute, new[] { 0 })));

            // The Read flow ignores the job setting and ends with reading region 0.
            Assert.Equal(start.Append("Read[0]"), Steps(driver.ConstructOperationQueue(ExecutionFlowType.Read, new[] { 0 })));

            // An empty region list is rejected with InvalidDriver rather than giving a queue
            // without data steps.
            var error = Assert.Throws<ViperException>(() => driver.ConstructOperationQueue(ExecutionFlowType.Read, new int[0]));
            Assert.Equal(ErrorCodes.InvalidDriver, error.ErrorCode);
        }

        /// <summary>A crafted full-flash image whose job checksum is 0x0461.</summary>
        internal static byte[] ChecksumImage()
        {
            // All bytes not set below stay zero, so only the marked bytes can reach the sum.
            var image = new byte[FlashBytes];
            image[0] = 0x10;
            image[3] = 0xFF;    // every fourth byte is left out
            image[5] = 0x20;
            for (int i = FlashBytes - 16; i < FlashBytes - 12; i++)
            {
                image[i] = 0xFF;    // the four bytes before the config words are skipped
            }
            // Config words from the lowest: word 3 takes mask 0xE1FF, word 2 0xF7FF, word 1 0x7BDF;
            // only their two low bytes count.
            new byte[] { 0xFF, 0xFF, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00 }.CopyTo(image, FlashBytes - 12);
            return image;
        }

        [Fact]
        public void JobChecksumSkipsEveryFourthByteAndMasksConfigWordsInReverse()
        {
            var driver = NewDriver();
            // CalculateJobChecksum reads the image from the memory range's UserDataStream. Word 3
            // (FF FF) under 0xE1FF gives 0xFF + 0xE1; word 2's low bytes (00 FF) give 0x00 + 0xF7;
            // word 1 (FF FF) gives 0xDF + 0x7B.
            driver.MemoryRanges.Add(new MemoryRange { UserDataStream = new MemoryStream(ChecksumImage()) });

            // 0x10 + 0x20 + (0xFF + 0xE1) + 0xF7 + (0xDF + 0x7B) = 0x461
            Assert.Equal("0461", driver.CalculateJobChecksum());
        }

        [Fact]
        public void ValidationChecksBitsOutsideTheMasks()
        {
            var driver = NewDriver();
            // These three values record no error and return false.
            Assert.Empty(Validate(driver, ImageWithConfigWords(0x7FFF, 0xF7FF, 0xFFFF), out bool result));
            Assert.False(result);

            // Bit 2 of word 2 lies outside its mask 0xF7F3.
            var errors = Validate(driver, ImageWithConfigWords(0x7FFF, 0xF7FB, 0xFFFF), out result);
            // One recorded error flips the result to true.
            Assert.True(result);
            Assert.StartsWith("Invalid value in Configuration Word 2", Assert.Single(errors).Message);
        }

        [Fact]
        public void VerifyOnlyWithCodeProtectionFailsValidation()
        {
            var driver = NewDriver();
            driver.JobProcessEnum = JobProgVerifyProcessPic24F.VerifyOnly;

            // 0x5FFF differs from the passing 0x7FFF only in bit 13; under VerifyOnly that alone
            // yields a single GPC bit error.
            var errors = Validate(driver, ImageWithConfigWords(0x5FFF, 0xF7FF, 0xFFFF), out bool result);

            Assert.True(result);
            Assert.Contains("GPC bit", Assert.Single(errors).Message);
        }

        [Fact]
        public void FourWordRegionValidatesAllFourWords()
        {
            uint[] masks = { 0x00FF, 0x00FF, 0x00FF, 0x00FF };
            var parameters = new AlgoPic24FParameters { ConfigWordMasks = masks, ConfigWordBlank = new uint[] { 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF } };
            // A small 64-byte region whose four config words take its last 16 bytes, at offsets
            // 48, 52, 56 and 60.
            var region = new AlgoPic24FProgramMemory("Flash", 0, 4, 16, new Dictionary<string, string>(), null, parameters, masks);
            var image = new byte[64];
            // Sets the two low bytes of each word to 0xFF, so every word reads 0xFFFF, equal to
            // its blank value.
            for (int i = 48; i < 64; i += 4)
            {
                image[i] = image[i + 1] = 0xFF;
            }
            // Byte 49 is the high byte of the word at 48, so word 4 becomes 0x7FFF while words 1
            // to 3 stay blank and raise no error.
            image[49] = 0x7F;   // word 4 is the lowest of the four, bit 15 lies outside its mask
            foreach (var word in new[] { region.ConfigWord1, region.ConfigWord2, region.ConfigWord3, region.ConfigWord4 })
            {
                Fill(word, image);
            }
            var errors = new Collection<DriverValidationError>();

            // The region's Validate gives the same true-on-error result as the driver's.
            Assert.True(region.Validate(ref errors));
            Assert.StartsWith("Invalid value in Configuration Word 4", Assert.Single(errors).Message);
        }

        [Fact]
        public void FootNotesDescribeEachVariant()
        {
            string ga10x = AlgoPic24FJxxxGA1xxFootNotes.getFootNotes(Pic24FDevices.PIC24FJxxxGA10x);
            string gb1xx = AlgoPic24FJxxxGA1xxFootNotes.getFootNotes(Pic24FDevices.PIC24FJxxxGB1xx);
            string ga110 = AlgoPic24FJxxxGA1xxFootNotes.getFootNotes(Pic24FDevices.PIC24FJxxxGA110);

            // A new driver reports the GA10x footnotes.
            Assert.Equal(ga10x, NewDriver().FootNotes);
            Assert.DoesNotContain("PLLDIV", ga10x);
            Assert.DoesNotContain("I2C2SEL", ga10x);
            Assert.Contains("PLLDIV<2:0>", gb1xx);
            Assert.Contains("DISUVREG", gb1xx);
            Assert.Contains("I2C2SEL", ga110);
            // An enum value with no variant falls back to a fixed message instead of throwing.
            Assert.Equal("No Footnotes for selected device", AlgoPic24FJxxxGA1xxFootNotes.getFootNotes((Pic24FDevices)99));
        }
    }
}
