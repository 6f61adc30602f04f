/*
 * Holds the two access levels decoded from an access-level reply; only code in this assembly can
 * construct it.
 */
namespace Syraren.Proprietary.CommandProtocol
{
    public class GetAccessLevelResponse
    {
        /*
         * Properties
         */
        public AccessLevel AppAccessLevel { get; }
        public AccessLevel DiagAccessLevel { get; }


        /*
         * Methods
         */
        internal GetAccessLevelResponse(AccessLevel appAccessLevel, AccessLevel diagAccessLevel)
        {
            this.AppAccessLevel = appAccessLevel;
            this.DiagAccessLevel = diagAccessLevel;
        }
    }
}
