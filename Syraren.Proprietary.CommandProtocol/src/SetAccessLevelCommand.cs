/*
 * Encodes the requested application and diagnostic levels into a four-byte set command and turns
 * the reply into Ok or ErrorResponse.
 */
using System;
using System.Collections.Generic;

namespace Syraren.Proprietary.CommandProtocol
{
    public class SetAccessLevelCommand : CommandBase
    {
        /// <summary>
        /// Counts the bytes after the header and length bytes: the 0x05 command byte and the access
        /// byte.
        /// </summary>
        private const Int32 COMMAND_LENGTH = 2;

        /*
         * Properties
         */
        public AccessLevel AppAccessLevel { get; }
        public AccessLevel DiagAccessLevel { get; }


        /*
         * Methods
         */
        public SetAccessLevelCommand(AccessLevel appAccessLevel, AccessLevel diagAccessLevel)
        {
            this.AppAccessLevel = appAccessLevel;
            this.DiagAccessLevel = diagAccessLevel;
        }


        public List<Byte> CreateCommand(Byte address)
        {
            var cmd = new List<Byte>();
            // A literal length is used instead of L, because L would count only the words in this
            // string, not the access byte appended below.
            CommandFactory.TryFromString(address, String.Format("{0} {1} {2}", CommandFactory.HEADER_FIELD, COMMAND_LENGTH, NET_ACCESS_COMMAND), out cmd);

            Int32 accessLevel = 0;
            // For example, app TUNE and diag FULL give (2 << 4) | (1 << 2) = 0x24; SetField masks
            // each level to two bits.
            accessLevel = SetField(accessLevel, (Int32)DiagAccessLevel, NET_DIAGNOSTIC_FIELD_OFFSET, NET_DIAGNOSTIC_FIELD_LENGTH);
            accessLevel = SetField(accessLevel, (Int32)AppAccessLevel, NET_APPLICATION_FIELD_OFFSET, NET_APPLICATION_FIELD_LENGTH);
            cmd.Add((Byte)accessLevel);

            return cmd;
        }

        public IResult<SetAccessLevelResponse, ErrorResponse> GetResponse(List<Byte> responseBytes)
        {
            // Any reply that is not an error counts as success, and its contents are not read.
            if (ErrorResponse.IsErrorResponse(responseBytes))
            {
                return new Error<SetAccessLevelResponse, ErrorResponse>(new ErrorResponse(responseBytes));
            }
            else
            {
                return new Ok<SetAccessLevelResponse, ErrorResponse>(new SetAccessLevelResponse());
            }
        }
    }
}
