/*
 * Fixes BitField's size argument at 12, passing the byte array straight through.
 */
using Syraren.Applications.IOHubEthernetConfig.Model.Utils;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Parameter;

public class BitField12(byte[] field) : BitField(12, field);
