/*
 * Bit-field parameter holding a firmware version, split into Major, Minor, Build and Complete.
 */
namespace Syraren.Applications.ClearView.Model.Parameters
{
    public interface IFirmwareVersionParam : IBitFieldParam
    {
        /// <summary>
        /// Field key names that match the uint properties below; keep each name in step with its
        /// property.
        /// </summary>
        public const string MajorKey = "Major"; 
        public const string MinorKey = "Minor"; 
        public const string BuildKey = "Build"; 
        public const string CompleteKey = "Complete";
        uint Major { get; }
        uint Minor { get; }
        uint Build { get; }
        uint Complete { get; }
        /// <summary>
        /// Declares Value again with the same type as IBitFieldParam.Value; one string property in
        /// an implementation satisfies both.
        /// </summary>
        string Value { get; }
    }
}
