/*
 * Builds the drive's parameter objects by combining what the node reports with the bundled ESI XML
 * description. The constructor parses the description once. It picks the Device entry that matches
 * the node's identity, records a display name for every index/subindex under a "hhhh s" key, and
 * keeps unit, limit and PDO flag text for entries that have them. GetEcParams then walks the
 * node's parameters in order and looks each one up by the same key. AddParam then chooses a
 * bit-field, string or double parameter and fills in unit, PDO options and min/max from the parsed
 * data. Entries that the description does not know still get a placeholder name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Applications.ClearView.Model.Properties;
using Syraren.Utilities.Logging;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT
{
	internal class EcParamGenerator
	{
		/// <summary>
		/// Joins a parent object's name to its subindex 0 name in the name map. CreateParamString
		/// and CreateParamDouble split on it again, so "A^@^B" becomes parent description "A" and
		/// name "B".
		/// </summary>
		private const string ECAT_SUBITEM_DELIM = "^@^";

		/// <summary>
		/// Raw text from the description, kept unparsed until a parameter is created; a field is
		/// null when its element is missing.
		/// </summary>
		private struct EsiInfo
		{
			public string? Default;
			public string? Unit;
			public string? Min;
			public string? Max;
			public string? PdoMapping;
		}

		/// <summary>
		/// Maps "hhhh s" keys, such as "60FE 2", to display names; only ParseESIFile fills it.
		/// </summary>
		private readonly IReadOnlyDictionary<string, string> m_esiIndexToName;
		/// <summary>
		/// Its field initialiser runs before the constructor body, and ParseESIFile depends on that
		/// because it adds entries to this dictionary.
		/// </summary>
		private readonly Dictionary<string, EsiInfo> m_esiInfo = new();

		/// <summary>
		/// The register fields.
		/// </summary>
		/// <remarks>
		/// Fields are stored against index and subindex.
		/// Subindex, and a space are appended to the end of the index.
		/// Example:
		///  "6040 0"
		///  "60FD 0"
		///  "60FE 1"
		///  "60FE 2"
		/// Indices that fields are needed for:
		///  6040  0 - Control Word
		///  6041  0 - Status Word
		///  60B8  0 - Touch Probe Function
		///  60B9  0 - Touch Probe Status
		///  60FD  0 - Digital Inputs
		///  60FE  1 - Digital Output Physical
		///  60FE  2 - Digital Output Bit Mask
		/// </remarks>
		private readonly Dictionary<string, IRegisterFields> m_fieldDefinitions = new()
		{
			{ "6040 0", new EcControlWordFields() },
			{ "6041 0", new EcStatuswordFields() },
			{ "60B8 0", new TouchProbeFunctionFields() },
			{ "60B9 0", new TouchProbeStatusFields() },
			{ "60FD 0", new DigitalInputRegisterFields() },
			{ "60FE 1", new DigitalOutputRegisterFields() },
			{ "60FE 2", new DigitalOutputRegisterFields() },
		};

		/// <summary>
		/// Name and limit data are fixed at construction, so a generator describes only the device
		/// type of the node it was built with.
		/// </summary>
		internal EcParamGenerator(sFndCLIWrapper.cliINode node)
		{
			m_esiIndexToName = ParseESIFile(node);
		}

		private IReadOnlyDictionary<string, string> ParseESIFile(sFndCLIWrapper.cliINode node)
		{
			IDictionary<string, string> indexToName = new Dictionary<string, string>();
			XmlDocument esiDoc = new XmlDocument();
			// The description is a bundled resource string, so the same XML is parsed for every
			// node; LoadXml throws if that XML is not well-formed.
			var cpDevice = Resources.Syraren_ClearPathEC_ESI;
			esiDoc.LoadXml(cpDevice);

			string productCode;
			string revNumber;
			
			try
			{
				// Reads subindexes 2 and 3 of 0x1018 and adds a "#x" prefix so the text can be
				// compared with the ProductCode and RevisionNo attributes as they are written in
				// the XML.
				productCode = "#x" + Convert.ToUInt64(node.Info.Ex.GetEtherCatParamValue((ushort)0x1018, (byte)2), CultureInfo.InvariantCulture).ToString("X", CultureInfo.InvariantCulture);
				revNumber = "#x" + Convert.ToUInt64(node.Info.Ex.GetEtherCatParamValue((ushort)0x1018, (byte)3), CultureInfo.InvariantCulture).ToString("X", CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				TekLogger.LogWarn($"Could not load the identity object (x1018) from the node. " +
					$"{e.Message}; {e.InnerException?.Message}");
				// When the identity cannot be read, both values fall back to "#x1", so only a
				// Device whose attributes are exactly that text is used.
				productCode = "#x1";
				revNumber = "#x1";
			}

			XmlNodeList deviceNodes = esiDoc.SelectNodes("/EtherCATInfo/Descriptions/Devices/Device");
			XmlNode? esiDevice = null;
			foreach (XmlNode deviceNode in deviceNodes)
			{
				if (deviceNode == null)
					continue;
				XmlNode type = deviceNode.SelectSingleNode("Type");
				// Compared as exact, case-sensitive strings, and the first matching Device is
				// used. When none matches, esiDevice stays null, objects is null and the returned
				// map is empty, so every parameter gets a fallback name.
				if (productCode == type.Attributes["ProductCode"].Value && revNumber == type.Attributes["RevisionNo"].Value)
				{
					esiDevice = deviceNode!;
					break;
				}
			}

			XmlNode? objects = esiDevice?.SelectSingleNode("Profile/Dictionary/Objects");
			XmlNode? dataTypes = esiDevice?.SelectSingleNode("Profile/Dictionary/DataTypes");

			if (objects != null)
			{
				foreach (XmlNode objectNode in objects.ChildNodes)
				{
					if (objectNode == null)
						continue;
					string index = objectNode.SelectSingleNode("Index")!.InnerText;
					int hexLength = index.Length;
					// Keeps the last four characters of the index text, so "#x6040" gives "6040".
					// Keys built from the node use uppercase X4 hex, so they match only text
					// written the same way.
					string hexIndex = index.Substring(hexLength - 4, 4);

					string paramName = objectNode.SelectSingleNode("Name")!.InnerText;
					string paramType = objectNode.SelectSingleNode("Type")!.InnerText;
					// Finds the object's type definition in the DataTypes section; only objects
					// with subitems use it, because their subindex names and flags are stored
					// there.
					XmlNode? containerDataType = dataTypes?.SelectSingleNode($"descendant::DataType[Name='{paramType}']");
					// An object with no Info/SubItem entries is treated as a single value at
					// subindex 0.
					if (objectNode.SelectSingleNode("Info")!.SelectNodes("SubItem")!.Count == 0)
					{
						indexToName.Add($"{hexIndex} 0", paramName);

						var esiInfo = GetEsiInfo(objectNode.SelectSingleNode("Info"), objectNode.SelectSingleNode("Flags")!);
						// For a single-value object, the info is kept only when a unit or a limit
						// is present, so a PdoMapping flag on its own does not reach AddParam.
						if (!string.IsNullOrWhiteSpace(esiInfo.Unit)
							|| !string.IsNullOrWhiteSpace(esiInfo.Min)
							|| !string.IsNullOrWhiteSpace(esiInfo.Max))
						{
							m_esiInfo.Add($"{hexIndex} 0", esiInfo);
						}
					}
					else
					{
						// Without a matching DataType the subindex names are unknown, so the whole
						// object is skipped and its entries get placeholder names.
						if (containerDataType == null)
							continue;
						foreach (XmlNode subItem in containerDataType.SelectNodes("SubItem"))
						{
							// Stops at the first SubItem that lacks a SubIdx element, so later
							// subitems of that type get no names.
							if (!(subItem?.SelectNodes("SubIdx").Count > 0))
								break;
							string subParamName;
							int subIdx = (Convert.ToInt32(subItem.SelectSingleNode("SubIdx")?.InnerText, CultureInfo.InvariantCulture));
							// Only subindex 0 carries the parent name, joined by
							// ECAT_SUBITEM_DELIM; GetEcParams later copies the parent description
							// from that entry to the subindexes that follow it.
							subParamName = (subIdx == 0) ? paramName + ECAT_SUBITEM_DELIM + subItem.SelectSingleNode("Name").InnerText : subItem.SelectSingleNode("Name").InnerText;
							// Add throws if the description repeats an index/subindex pair.
							indexToName.Add($"{hexIndex} {subIdx}", subParamName);

							 // Info subitems are matched by position, not by SubIdx: the subIdx-th
							 // Info/SubItem supplies the limits for subindex subIdx. When subIdx
							 // equals the count, the indexer returns null and the continue below
							 // skips that entry.
							 if (objectNode.SelectSingleNode("Info").SelectNodes("SubItem").Count >= subIdx)
							{
								var subItemNode = objectNode.SelectSingleNode("Info").SelectNodes("SubItem")[subIdx];
								if (subItemNode == null)
									continue;
								// Unit and limits come from the object's Info subitem, while
								// PdoMapping comes from the Flags of the DataType subitem.
								var esiInfo = GetEsiInfo(subItemNode.SelectSingleNode("Info"), subItem.SelectSingleNode("Flags"));
								if (!string.IsNullOrWhiteSpace(esiInfo.Unit)
									|| !string.IsNullOrWhiteSpace(esiInfo.Min)
									|| !string.IsNullOrWhiteSpace(esiInfo.Max)
									|| !string.IsNullOrWhiteSpace(esiInfo.PdoMapping))
								{
									m_esiInfo.Add($"{hexIndex} {subIdx}", esiInfo);
								}
							}
						}
					}
				}
			}
			return (IReadOnlyDictionary<string, string>) indexToName;
		}

		private static EsiInfo GetEsiInfo(XmlNode? info, XmlNode flags)
		{
			// A missing element, or a null info node, leaves that value null instead of throwing.
			var defaultValue = info?.SelectSingleNode("DefaultValue")?.InnerText;
			var unit = info?.SelectSingleNode("Unit")?.InnerText;
			var min = info?.SelectSingleNode("MinValue")?.InnerText;
			var max = info?.SelectSingleNode("MaxValue")?.InnerText;
			var pdoMapping = flags?.SelectSingleNode("PdoMapping")?.InnerText;
			return new () {Default = defaultValue, Unit = unit, Min = min, Max = max, PdoMapping = pdoMapping};
		}

		/// <summary>
		/// "r" and "t" are the only texts that map; any other text, including null or an empty
		/// string, gives PdoOptions.None.
		/// </summary>
		private static PdoOptions MapPdoOptions(string? esiText)
		{
			switch (esiText)
			{
				case "r":
					return PdoOptions.RxPdo;
				case "t":
					return PdoOptions.TxPdo;
				default:
					return PdoOptions.None;
			}
		}

		/// <summary>
		/// The ESI lookups are keyed by the node's parameter index, so this must run on the same
		/// node the generator was built with. The returned list keeps the node's parameter order.
		/// </summary>
		public List<IEcParameterBase> GetEcParams(sFndCLIWrapper.cliINode node, INodeAccessLevel nodeAccessLevel, INodeParameter<uint> esmState)
		{
			List<IEcParameterBase> ecParams = new List<IEcParameterBase>();
			var accessLevels = node.Info.Ex.ParamInfo;
			uint numParams = node.Info.Ex.GetEtherCatParamCount();
			for (uint i = 0; i < numParams; i++)
			{
				sFndCLIWrapper.cliIEtherCatParameter parameter;
				try
				{
					parameter = node.Info.Ex.GetEtherCatParameter((ushort)i);
				}
				catch (Exception e)
				{
					TekLogger.LogWarn($"Parameter index {i} was not loaded from the node. {e.Message}; {e.InnerException?.Message}");
					try
					{
						// Reading EtherCatEepromAccess tests whether the node still responds. If
						// the read succeeds, the failed parameter is skipped and the loop goes on;
						// if it throws, the list built so far is returned and the remaining
						// parameters are not loaded.
						var dummy = node.Info.Ex.EtherCatEepromAccess;
						continue;
					}
					catch (Exception err)
					{
						TekLogger.LogWarn($"Could not continue after error to get parameter at index {i}: {err.Message}; {err.InnerException?.Message}");
						return ecParams;
					}
				}
				// Uses the same "hhhh s" key format as ParseESIFile, so index 0x60FE with subindex
				// 2 gives "60FE 2".
				var indexSubindex = $"{parameter.Index:X4} {parameter.Subindex}";
				// Entries with no name get "** Description Missing **" at subindex 0 and text such
				// as "SubIndex 005" for subindex 5.
				string name = (m_esiIndexToName.ContainsKey(indexSubindex))
					? m_esiIndexToName[indexSubindex]
					: (parameter.Subindex == 0) ? "** Description Missing **" : $"SubIndex {parameter.Subindex:D3}";
				string? parentDesc = null;
				// Stays null except for subindex 0 of objects in the range 0x2000–0x2FFF. For
				// those, the low 12 bits select the ParamInfo entry, so 0x2034 looks up ParamNum
				// 0x034, and a missing entry also leaves it null.
				sFndCLIWrapper.cliNodeAccessLevel? subParamWriteAccessLevel = null;
				if (parameter.Subindex != 0)
				{
					// Takes the parent description from the previously added parameter when it
					// belongs to the same object; otherwise it stays null.
					if (ecParams.Count > 0 && ecParams[^1].Index == parameter.Index)
						parentDesc = ecParams[^1].ParentDesc;
				}
				else if(((uint)parameter.Index & 0xF000) == 0x2000)
					subParamWriteAccessLevel = accessLevels.FirstOrDefault(x => x.ParamNum == ((uint)parameter.Index & 0x0FFF))?.WriteAccessLevel;

				// Each parameter gets its own write-access provider, which combines the node
				// access level, the state parameter and the optional level taken from ParamInfo.
				var parameterWriteAccessProvider = new EcWriteAccessProvider(nodeAccessLevel, parameter, esmState, subParamWriteAccessLevel);
				AddParam(ecParams, parameter, indexSubindex, name, parentDesc, parameterWriteAccessProvider);
			}
			return ecParams;
		}

		private void AddParam(List<IEcParameterBase> ecParams, sFndCLIWrapper.cliIEtherCatParameter parameter, string indexSubindex, string name, string? parentDesc, IWriteAccessProvider writeAccessProvider)
		{
			IUnit? unit = null;
			PdoOptions pdoMapping = PdoOptions.None;

			// Without ESI info, the unit stays null and the PDO options stay None.
			if (m_esiInfo.ContainsKey(indexSubindex))
			{
				var cliUnit = m_esiInfo[indexSubindex].Unit;
				// An unrecognised unit code leaves unit null, so the result of TryMapUnit is not
				// needed here.
				if(cliUnit != null)
					EcUnitMapping.TryMapUnit(cliUnit, out unit);

				pdoMapping = MapPdoOptions(m_esiInfo[indexSubindex].PdoMapping);
			}

			// The fixed register keys take precedence over the parameter's own type, and bit-field
			// parameters are built without a unit.
			if (m_fieldDefinitions.ContainsKey(indexSubindex))
			{
				ecParams.Add(CreateParamBitfield(m_fieldDefinitions[indexSubindex].GetFields(), parameter, writeAccessProvider, name, pdoMapping, parentDesc));
				return;
			}
			// String and hex-display parameters get no min/max; every other entry becomes a double
			// parameter.
			if (parameter.IsString || parameter.IsHexDisplay)
			{
				ecParams.Add(CreateParamString(parameter, writeAccessProvider, name, pdoMapping, parentDesc, unit));
				return;
			}
			ecParams.Add(CreateParamDouble(parameter, writeAccessProvider, name, pdoMapping, parentDesc, unit));
		}

		private static IEcParameterBase CreateParamBitfield(IReadOnlyList<FieldDefinition> fieldList, sFndCLIWrapper.cliIEtherCatParameter parameter, IWriteAccessProvider writeAccessProvider, string name, PdoOptions pdoMapping, string? parentDesc)
		{
			IDictionary<string, IParamField> paramFields = new Dictionary<string, IParamField>();
			// The parameter is created before its fields because each ParamField takes it as its
			// parent. The dictionary is filled afterwards, and a repeated field name throws.
			IEcBitFieldParam param = new EcBitFieldParam(paramFields, parameter, writeAccessProvider, name, pdoMapping, parentDesc, null);
			foreach (var field in fieldList)
			{
				paramFields.Add(field.Name, new ParamField(param, field.Name, field.WordIndex, field.Section, field.States, field.Visibility));
			}
			return param;
		}

		private static IEcParameter<string> CreateParamString(sFndCLIWrapper.cliIEtherCatParameter parameter, IWriteAccessProvider writeAccessProvider, string name, PdoOptions pdoMapping, string? parentDesc = null, IUnit? unit = null)
		{
			// Only subindex 0 names can carry the delimiter, because ParseESIFile adds it only
			// there; the two parts of the split replace the name and the parent description that
			// were passed in.
			if (parameter.Subindex == 0 && name.Contains(ECAT_SUBITEM_DELIM))
			{
				var splitLabel = name.Split(ECAT_SUBITEM_DELIM, StringSplitOptions.None);
				var localParentDesc = splitLabel[0];
				name = splitLabel[1];
				return new EcParameterString(parameter, writeAccessProvider, name, pdoMapping, localParentDesc, unit);
			}
			return new EcParameterString(parameter, writeAccessProvider, name, pdoMapping, parentDesc, unit);
		}

		private IEcParameter<double> CreateParamDouble(sFndCLIWrapper.cliIEtherCatParameter parameter, IWriteAccessProvider writeAccessProvider, string name, PdoOptions pdoMapping, string? parentDesc = null, IUnit? unit = null)
		{
			string indexSubindex = $"{parameter.Index:X4} {parameter.Subindex}";
			double? minValue = null;
			double? maxValue = null;
			if (m_esiInfo.ContainsKey(indexSubindex))
			{
				// Trim removes any leading or trailing '#' and 'x' characters, so "#x00FF" becomes
				// "00FF" before conversion.
				var min = m_esiInfo[indexSubindex].Min?.Trim('#', 'x');
				var max = m_esiInfo[indexSubindex].Max?.Trim('#', 'x');
				minValue = ConvertHexStringToNumber(parameter, min);
				maxValue = ConvertHexStringToNumber(parameter, max);
			}
			if (parameter.Subindex == 0 && name.Contains(ECAT_SUBITEM_DELIM))
			{
				var splitLabel = name.Split(ECAT_SUBITEM_DELIM, StringSplitOptions.None);
				var localParentDesc = splitLabel[0];
				name = splitLabel[1];
				return new EcParameterDouble(parameter, writeAccessProvider,name, pdoMapping, localParentDesc, minValue, maxValue, unit);
			}
			return new EcParameterDouble(parameter, writeAccessProvider,name, pdoMapping, parentDesc, minValue, maxValue, unit);
		}

		/// <summary>
		/// Returns null for blank text and for sizes other than 1, 2 or 4 bytes. For example, a
		/// 2-byte parameter with bytes FF FF gives 65535 when unsigned and -1 when signed.
		/// </summary>
		private static double? ConvertHexStringToNumber(sFndCLIWrapper.cliIEtherCatParameter parameter, string? num)
		{
			if (!string.IsNullOrWhiteSpace(num))
			{
				byte[] bytes = HexHelper.HexToByteArray(num);
				// We need exactly this number of bytes. Signed numbers might be returned as a larger byte array and non-signed numbers may be returned as a smaller byte array.
				if (bytes.Length != parameter.Size)
				{
					// This method will add bytes onto the END of the list if size is greater and truncate the END of the list if the size is less.
					Array.Resize(ref bytes, (int)parameter.Size);
				}
				// The IsSigned flag decides how the same bytes are interpreted.
				switch (parameter.Size)
				{
					case 1:
						if (!parameter.IsSigned)
							return (double)bytes[0];
						else
							return (double)(sbyte)bytes[0];
					case 2:
						if (!parameter.IsSigned)
							return (double)BitConverter.ToUInt16(bytes);
						else
							return (double)BitConverter.ToInt16(bytes);
					case 4:
						if (!parameter.IsSigned)
							return (double)BitConverter.ToUInt32(bytes);
						else
							return (double)BitConverter.ToInt32(bytes);
				}
			}
			return default;
		}

	}
}
