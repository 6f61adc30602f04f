/*
 * Bit-field parameter holding a shipout version as firmware major, minor and build plus a settings
 * version.
 */
namespace Syraren.Applications.ClearView.Model.Parameters
{
    public interface IShipoutVersionParam : IBitFieldParam
    {
        /// <summary>
        /// Field key names that match the four uint properties below; keep each name in step with
        /// its property.
        /// </summary>
        public const string FwMajorKey = "FwMajor";
        public const string FwMinorKey = "FwMinor";
        public const string FwBuildKey = "FwBuild";
        public const string SettingsVersionKey = "SettingsVersion";
        uint FwMajor
        {
            get;
        }
        uint FwMinor
        {
            get;
        }
        uint FwBuild
        {
            get;
        }
        uint SettingsVersion
        {
            get;
        }

    }
}
