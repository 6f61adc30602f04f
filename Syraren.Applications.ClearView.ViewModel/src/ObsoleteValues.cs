/*
 * Messages for [Obsolete] marks on view-model members that remain only for existing bindings.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    internal static class ObsoleteValues
    {
        /// <summary>
        /// The member has no matching variable in the drive's status data any more.
        /// </summary>
        public const string NoRelatedCstVariable = "No related drive status variable exists for this member.";
    }
}
