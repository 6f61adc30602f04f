/*
 * Fixes BitField's size argument at 4, passing the byte array straight through.
 */
using Syraren.Applications.IOHubEthernetConfig.Model.Utils;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Parameter;

public class BitField4(byte[] field) : BitField(4, field);
