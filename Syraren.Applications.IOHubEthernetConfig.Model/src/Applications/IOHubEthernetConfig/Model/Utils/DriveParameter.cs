/*
 * Describes one drive parameter: T, exposed as Type, chooses how EIPUtil.SendConfigParam encodes
 * values, Bank and Num address the parameter on the node, and Scale multiplies numeric values
 * before sending.
 */
using System;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils
{
    public class DriveParameter<[System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties)] 
        T>(string name, byte bank, byte num, double scale) : IDriveParameter
        where T : notnull
    {
        public Type Type => typeof(T);
        public string Name { get; } = name;
        public byte Bank { get; } = bank;
        public byte Num { get; } = num;
        public double Scale { get; } = scale;
    }
}
