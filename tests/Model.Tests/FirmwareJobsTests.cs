/*
 * Tests of the model's firmware jobs: FlashUpdater runs the flashing program on an image and passes
 * each header line it prints on as header info (the flashing programs' stand-in is put where
 * FlashUpdater looks for the legacy updater beside the program); a flash without an image stops at
 * the image check, reported as a failed step. The flash run itself starts from the network tree and
 * the shared system manager, whose constructor names WPF types, so it is not run here.
 */
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Flash;
using Xunit;

namespace Model.Tests
{
    public class FirmwareJobsTests
    {
        /// <summary>Puts the stand-in, with its assembly, at the legacy updater's place.</summary>
        private static void InstallFlasher()
        {
            string target = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, @"..\..\..\Flash Utilities\LegacyFlashUpdater.exe"));
            string dir = Path.GetDirectoryName(target);
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "Flasher.exe" : "Flasher"), target, true);
            foreach (string file in new[] { "Flasher.dll", "Flasher.runtimeconfig.json" })
            {
                if (!File.Exists(Path.Combine(dir, file))) File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(dir, file));
            }
        }

        [Fact]
        public void Flash_WithoutAnImage_FailsAtTheImageCheck()
        {
            var updater = new FlashUpdater();
            ProgressEventArgs report = null;
            updater.Progress.AddHandler((s, e) => report = e);

            // The firmware page passes an empty path when no image is chosen; the check comes
            // before the network tree is used.
            Assert.Throws<FileNotFoundException>(() => updater.Flash(null, null, new NodeAddress(0, 0), string.Empty));

            Assert.True(report.Failed);
            Assert.StartsWith("Checking File", report.Stage);
        }

        [Fact]
        public void FlashUtility_IsLookedUpByTheNodesFamily()
        {
            // The firmware page checks this for the active node before it flashes: the
            // ClearPath-SC motors take the legacy updater, installed here, and the EtherCAT drive
            // the serial flash programmer, which is not.
            InstallFlasher();

            Assert.True(FlashUpdater.FlashUtilityPresent(sFndCLIWrapper.cliNodeIds.NODEID_CS));
            Assert.False(FlashUpdater.FlashUtilityPresent(sFndCLIWrapper.cliNodeIds.NODEID_EC));
        }

        [Fact]
        public async Task RomHeader_IsReadFromTheImage()
        {
            InstallFlasher();
            string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rom");
            try
            {
                File.WriteAllBytes(image, Enumerable.Range(0, 64).Select(i => (byte)i).ToArray());
                var updater = new FlashUpdater();
                var header = new Dictionary<string, string>();
                var parsed = new TaskCompletionSource<bool>();
                updater.HeaderInfo.AddHandler((s, e) =>
                {
                    header[e.Item] = e.Data;
                    if (e.Item == "Processor") parsed.TrySetResult(true);
                });

                Assert.True(await updater.GetRomHeaderAsync(image, parsed));

                Assert.Contains("Chip", header.Keys);
                Assert.Contains("Checksum", header.Keys);
            }
            finally
            {
                File.Delete(image);
            }
        }
    }
}
