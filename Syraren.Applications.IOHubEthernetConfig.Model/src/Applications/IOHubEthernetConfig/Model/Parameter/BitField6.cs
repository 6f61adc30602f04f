/*
 * Fixes BitField's size argument at 6, passing the byte array straight through.
 */
using Syraren.Applications.IOHubEthernetConfig.Model.Utils;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Parameter;

public class BitField6(byte[] field) : BitField(6, field);
