/*
 * Fixes BitField's size argument at 2, passing the byte array straight through.
 */
using Syraren.Applications.IOHubEthernetConfig.Model.Utils;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Parameter;

public class BitField2(byte[] field) : BitField(2, field);
