/*
 * Holds persisted version limits: an installer version string plus a minimum and a maximum
 * firmware version for each drive or hub family. Both classes call ApplyDefaults from their
 * constructor, so a new instance starts at 0.0 with no build number and an installer version of
 * "0.0.0". The MemberNotNull list tells the compiler that every property is set after that call.
 */
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class FwVersion : ISerializable
    {
        public FwVersion()
        {
            ApplyDefaults();
        }
        
        public int Major { get; set; }
        public int Minor { get; set; }
        /// <summary>
        /// Build is nullable and defaults to null, unlike Major and Minor, which reset to 0.
        /// </summary>
        public int? Build { get; set; }

        /// <summary>
        /// Resets in place, so callers holding this object see the cleared values.
        /// </summary>
        public void ApplyDefaults()
        {
            Major = 0;
            Minor = 0;
            Build = null;
        }
    }

    public class VersionSettings : ISerializable
    {
        public VersionSettings()
        {
            ApplyDefaults();
        }
        
        public string InstallerVersion { get; set; }

        public FwVersion ScMaxFwVersion { get; set; }
        public FwVersion ScMinFwVersion { get; set; }
        
        public FwVersion MicroLoopMaxFwVersion { get; set; }

        public FwVersion MicroLoopMinFwVersion { get; set; }

        public FwVersion EcMaxFwVersion { get; set; }
        public FwVersion EcMinFwVersion { get; set; }

        public FwVersion IpMaxFwVersion { get; set; }
        public FwVersion IpMinFwVersion { get; set; }

        public FwVersion IoHubMaxFwVersion { get; set; }
        public FwVersion IoHubMinFwVersion { get; set; }

        public FwVersion IpNativeMaxFwVersion { get; set; }
        public FwVersion IpNativeMinFwVersion { get; set; }
        
        [MemberNotNull(nameof(InstallerVersion), nameof(ScMaxFwVersion), nameof(ScMinFwVersion),
            nameof(MicroLoopMaxFwVersion), nameof(MicroLoopMinFwVersion), nameof(EcMaxFwVersion), nameof(EcMinFwVersion),
            nameof(IpMaxFwVersion), nameof(IpMinFwVersion), nameof(IoHubMaxFwVersion), nameof(IoHubMinFwVersion),
            nameof(IpNativeMaxFwVersion), nameof(IpNativeMinFwVersion))]
        public void ApplyDefaults()
        {
            InstallerVersion = "0.0.0";
            // Each limit gets its own FwVersion instance, so changing one object, say
            // ScMaxFwVersion.Major, leaves every other limit at its default.
            ScMaxFwVersion = new FwVersion();
            ScMinFwVersion = new FwVersion();
            MicroLoopMaxFwVersion = new FwVersion();
            MicroLoopMinFwVersion = new FwVersion();
            EcMaxFwVersion = new FwVersion();
            EcMinFwVersion = new FwVersion();
            IpMaxFwVersion = new FwVersion();
            IpMinFwVersion = new FwVersion();
            IoHubMaxFwVersion = new FwVersion();
            IoHubMinFwVersion = new FwVersion();
            IpNativeMaxFwVersion = new FwVersion();
            IpNativeMinFwVersion = new FwVersion();
        }
    }
}
