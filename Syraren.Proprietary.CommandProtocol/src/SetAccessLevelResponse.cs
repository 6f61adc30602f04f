/*
 * An empty marker for a successful set-access-level reply.
 */
namespace Syraren.Proprietary.CommandProtocol
{
    public class SetAccessLevelResponse
    {
        /*
         * Methods
         */
        internal SetAccessLevelResponse()
        {
        }
    }
}
