/*
 * The start path's file reads: the shipped VersionInfo.xml as ClearView.Instance reads it, the
 * port list of the application settings that the background port scan is given, and the event
 * sounds by the resource name the designer class asks for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Properties;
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
        public void EventSoundsLoadByTheDesignerClassName()
        {
            foreach (var sound in new[] { Resources.frcLimit, Resources.voltLimit, Resources.limitSwitch,
                                          Resources.shutdown, Resources.online, Resources.offline })
            {
                using (sound)
                    Assert.True(sound.Length > 0);
            }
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
