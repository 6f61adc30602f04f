/*
 * The start path's file reads: the shipped VersionInfo.xml as ClearView.Instance reads it, and the
 * port list of the application settings that the background port scan is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.Persistence;
using Xunit;

namespace ViewModel.Tests
{
    public class StartPathTests
    {
        [Fact]
        public void ShippedVersionInfoLoadsWithOpenLimits()
        {
            var info = new XmlSerializer<VersionSettings>(Path.Combine(AppContext.BaseDirectory, "VersionInfo.xml")).Deserialize();

            Assert.Equal("3.0.0", info.InstallerVersion);
            Assert.Equal(99, info.ScMaxFwVersion.Major);
            Assert.Equal(0, info.ScMinFwVersion.Major);
        }

        [Fact]
        public void SavedPortListComesBackForThePortScan()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var settings = new PersistentAppSettings();
            settings.PortSettings.PortNames.AddRange(new[] { "COM3", "COM7" });

            new XmlSerializer<PersistentAppSettings>(path).Serialize(settings);
            var loaded = new XmlSerializer<PersistentAppSettings>(path).Deserialize();
            File.Delete(path);

            Assert.Equal(new List<string> { "COM3", "COM7" }, loaded.PortSettings.PortNames);
        }
    }
}
