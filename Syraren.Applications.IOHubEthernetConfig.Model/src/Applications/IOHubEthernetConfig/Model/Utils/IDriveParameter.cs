/*
 * Describes one drive parameter: its value type, name, Bank and Num bytes and a Scale.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils;

public interface IDriveParameter
{
    public Type Type { get; }

    public string Name { get; }

    public byte Bank { get; }

    public byte Num { get; }

    public double Scale { get; }
}
