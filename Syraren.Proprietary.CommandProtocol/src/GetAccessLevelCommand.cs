/*
 * Builds the access-level query packet and decodes the reply into application and diagnostic
 * levels, or wraps it in an ErrorResponse.
 */
using System;
using System.Collections.Generic;

namespace Syraren.Proprietary.CommandProtocol
{
    /*
     * Description: Command class for getting the access level
     */
    public class GetAccessLevelCommand : CommandBase
    {
        /*
         * Methods
         */
        public List<Byte> GetCommand(Byte address)
        {
            var cmd = new List<Byte>();
            // The words "# L 5" become a header byte (0x80 ORed with the low four address bits), a
            // length byte of 3 - 2 = 1 and 0x05.
            CommandFactory.TryFromString(address, String.Format("{0} {1} {2}", CommandFactory.HEADER_FIELD, CommandFactory.LENGTH_FIELD, NET_ACCESS_COMMAND), out cmd);

            return cmd;
        }

        public IResult<GetAccessLevelResponse, ErrorResponse> GetResponse(List<Byte> responseBytes)
        {
            // Short replies are also rejected here, because the level byte is read at index 2.
            if (ErrorResponse.IsErrorResponse(responseBytes) || responseBytes.Count < 3)
            {
                return new Error<GetAccessLevelResponse, ErrorResponse>(new ErrorResponse(responseBytes));
            }

            var accessLevel = responseBytes[2];
            // For level byte 0x24, bits 4-5 give diagnostic 2 (FULL) and bits 2-3 give application
            // 1 (TUNE).
            var diagAccessLevel = (AccessLevel)GetField(accessLevel, NET_DIAGNOSTIC_FIELD_OFFSET, NET_DIAGNOSTIC_FIELD_LENGTH);
            var appAccessLevel = (AccessLevel)GetField(accessLevel, NET_APPLICATION_FIELD_OFFSET, NET_APPLICATION_FIELD_LENGTH);

            return new Ok<GetAccessLevelResponse, ErrorResponse>(new GetAccessLevelResponse(appAccessLevel, diagAccessLevel));
        }
    }
}
