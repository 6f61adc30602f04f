/*
 * Builds the list of EtherCAT parameters for a node by pairing each object read through the CLI
 * wrapper with names, units and limits from the embedded ESI XML. The constructor parses the ESI
 * once into two maps keyed by "HHHH s" strings (hex index, space, decimal subindex): one of
 * display names and one of unit/min/max text. GetEcParams walks the node's parameters in order and
 * looks each up by the same key form. It then picks a write-access provider and unit and creates a
 * string or double parameter, with min and max converted from ESI hex text. Subindex-0 names of
 * objects with sub-items carry the parent name behind a delimiter, which the Create methods split
 * back apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using sFndCLIWrapper;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT {
	using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
	using Syraren.Applications.ClearView.Model.Parameters;
	using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
	using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
	using Syraren.Applications.ClearView.Model.Properties;

	/// <summary>
	/// Helper class for generating ethercat parameters from the ESI file based on the subindex
	/// </summary>
	internal class EcParamGenerator {
		/// <summary>
		/// Joins an object's name to its subindex-0 item name in the name map so one string carries
		/// both; CreateParamString and CreateParamDouble split on it.
		/// </summary>
		private const string ECAT_SUBITEM_DELIM = "^@^";

		/// <summary>
		/// Loaded from the ESI file, maps an SDOID with the ECAT Index/SubIndex to the name inside the ESI file
		/// </summary>
		private readonly IReadOnlyDictionary<string, string> m_esiIndexToName;

		/// <summary>
		/// Raw text of an ESI entry's DefaultValue, Unit, MinValue and MaxValue elements, null
		/// where an element is absent.
		/// </summary>
		private struct EsiInfo {
			public string Default;
			public string Unit;
			public string Min;
			public string Max;
		}
		/// <summary>
		/// Keyed like m_esiIndexToName, but an entry is stored only when it has a unit, min or max;
		/// a default value alone is not kept.
		/// </summary>
		private readonly Dictionary<string, EsiInfo> m_esiInfo = new Dictionary<string, EsiInfo>(); // this is for deriving the unit, min, and max.

		private readonly ILogger<EcParamGenerator> m_logger = Logging.LoggerFactorySingleton.Instance.CreateLogger<EcParamGenerator>();

		/// <summary>
		/// Constructor for the Ethercat param generator
		/// </summary>
		internal EcParamGenerator() {
			m_esiIndexToName = ParseESIFile();
		}

		/// <summary>
		/// Reads the embedded ESI resource and fills both maps. Objects whose Info has no SubItem
		/// get one entry at subindex 0. Objects with sub-items take their subindex list from the
		/// matching DataType definition. Dictionary.Add throws if the ESI repeats a key.
		/// </summary>
		private IReadOnlyDictionary<string, string> ParseESIFile() {
			IDictionary<string, string> indexToName = new Dictionary<string, string>();

			// Load the ESI Index-to-Name mapping file
			var doc = new System.Xml.XmlDocument();

			doc.LoadXml(Resources.Syraren_ClearPathEC_ESI);
			var objects = doc.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Profile/Dictionary/Objects");
			var datatypes = doc.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Profile/Dictionary/DataTypes");
			if (objects != null) {
				foreach (var nd in objects.ChildNodes) {
					if (!(nd is System.Xml.XmlNode xnode))
						continue;

					var xnIndex = xnode.SelectSingleNode("Index").InnerText;      // ex: 0x6022
					// Keeps the last four characters, so the key holds the index without its
					// prefix; GetEcParams builds its keys with the X4 format to match.
					var hex = xnIndex.Substring(xnIndex.Length - 4, 4);           // 6022
					var xnName = xnode.SelectSingleNode("Name").InnerText;        // Vel Supply Voltage
					var dataTypeName = xnode.SelectSingleNode("Type").InnerText;  // N.str(8)
					// Finds the DataType whose Name equals this object's Type; that definition
					// supplies the SubItem list with SubIdx values.
					var node = datatypes?.SelectSingleNode($"descendant::DataType[Name='{dataTypeName}']");

					if (xnode.SelectSingleNode("Info").SelectNodes("SubItem").Count == 0) {
						indexToName.Add($"{hex} 0", xnName);

						var info = GetEsiInfo(xnode.SelectSingleNode("Info"));
						if (!string.IsNullOrWhiteSpace(info.Unit) || !string.IsNullOrWhiteSpace(info.Min) || !string.IsNullOrWhiteSpace(info.Max))
							m_esiInfo.Add($"{hex} 0", info);
					} else if (node != null) {
						foreach (var xn in node.SelectNodes("SubItem")) {
							// break, not continue: the first item that isn't an XML node or has no
							// SubIdx ends this object's sub-items.
							if (!(xn is System.Xml.XmlNode subnode) || subnode.SelectNodes("SubIdx").Count <= 0)
								break;

							var subIdx = Convert.ToInt32(subnode.SelectSingleNode("SubIdx")?.InnerText);

							string subnodeName;
							// Subindex 0 stores "ObjectName^@^ItemName" so the object name
							// survives as the parent description; other subindices store only the
							// item name.
							if (subIdx == 0)
								subnodeName = $"{xnName}{ECAT_SUBITEM_DELIM}{subnode.SelectSingleNode("Name").InnerText}";
							else
								subnodeName = subnode.SelectSingleNode("Name").InnerText;

							indexToName.Add($"{hex} {subIdx}", subnodeName);

							// Info SubItems are picked by position, taken to match the subindex:
							// with three Info SubItems, subindex 2 reads the third and subindex 3
							// gets no unit/min/max.
							if (xnode.SelectSingleNode("Info").SelectNodes("SubItem").Count > subIdx) {
								var info = GetEsiInfo(xnode.SelectSingleNode("Info").SelectNodes("SubItem")[subIdx].SelectSingleNode("Info"));
								if (!string.IsNullOrWhiteSpace(info.Unit) || !string.IsNullOrWhiteSpace(info.Min) || !string.IsNullOrWhiteSpace(info.Max))
									m_esiInfo.Add($"{hex} {subIdx}", info);
							}
						}
					}
				}
			}

			return (IReadOnlyDictionary<string, string>)indexToName;
		}

		/// <summary>
		/// A null info node or any missing element leaves that field null rather than throwing.
		/// </summary>
		private EsiInfo GetEsiInfo(System.Xml.XmlNode info) {
			var @default = info?.SelectSingleNode("DefaultValue")?.InnerText;
			var unit = info?.SelectSingleNode("Unit")?.InnerText;
			var min = info?.SelectSingleNode("MinValue")?.InnerText;
			var max = info?.SelectSingleNode("MaxValue")?.InnerText;

			return new EsiInfo {
				Default = @default,
				Unit = unit,
				Min = min,
				Max = max,
			};
		}

		/// <summary>
		/// Read all of the ethercat parameter values from the node to update the ethercat parameters
		/// </summary>
		/// <param name="node"></param>
		public List<IEcParameterBase> GetEcParams(cliINode node, INodeAccessLevel nodeAccessLevel, IParameter<uint> esmState) {
			// List of all ethercat parameters
			var parameters = new List<IEcParameterBase>();

			// Parameter info used below to find the write access level of a 0x2xxx object.
			IEnumerable<cliIParamInfo> cliParamInfoIter = node.Info.Ex.ParamInfo;
			uint nEcParamCount = node.Info.Ex.GetEtherCatParamCount();   // Number of Ethercat parameters to attempt to retrieve.
			// Index of the previously added parameter; -1 never equals a uint index, so the first
			// parameter inherits no parent description.
			long lastAddedIndex = -1;

			// Retrieve all of the Ethercat parameters from the node.
			for (uint iEc = 0; iEc < nEcParamCount; iEc++) {
				cliIEtherCatParameter cliEtParm;
				try {
					cliEtParm = node.Info.Ex.GetEtherCatParameter((ushort)iEc);
				} catch (Exception e) {
					m_logger.LogWarning($"Parameter index {iEc} was not loaded from the node. {e.Message}; {e.InnerException?.Message}");

					// When one read fails, the EEPROM access property is probed. If that also
					// throws, the loop stops and the parameters gathered so far are returned;
					// otherwise only this index is skipped.
					try {
						var _ = node.Info.Ex.EtherCatEepromAccess;
						continue;
					} catch {
						return parameters;
					}
				}

				// Same key form as ParseESIFile: index 0x6022 with subindex 3 gives "6022 3".
				var esiLookupKey = $"{cliEtParm.Index:X4} {cliEtParm.Subindex}";
				string humanReadableName;
				// Without an ESI name, subindex 0 gets a placeholder and other subindices a
				// three-digit label, such as "SubIndex 005".
				if (m_esiIndexToName.ContainsKey(esiLookupKey))
					humanReadableName = m_esiIndexToName[esiLookupKey];
				else if (cliEtParm.Subindex == 0)
					humanReadableName = "** Description Missing **";
				else
					humanReadableName = $"SubIndex {cliEtParm.Subindex:D3}";

				string parentDesc = null;

				cliNodeAccessLevel? nodeAccessLevelParent = null;
				// A nonzero subindex takes the parent description of the parameter added just
				// before it, but only when that one has the same index. A subindex-0 object in
				// 0x2000–0x2FFF instead takes the write access level of the CLI parameter numbered
				// by its low 12 bits, so 0x2034 looks up ParamNum 0x34, or null if none matches.
				if (cliEtParm.Subindex != 0) {
					if (lastAddedIndex == cliEtParm.Index)
						parentDesc = parameters[parameters.Count - 1].ParentDesc;
				} else if ((cliEtParm.Index & 0xF000) == 0x2000) {
					nodeAccessLevelParent = cliParamInfoIter.FirstOrDefault(x => x.ParamNum == (cliEtParm.Index & 0xFFF))?.WriteAccessLevel;
				}

				var writeAccess = new EcWriteAccessProvider(nodeAccessLevel, cliEtParm, esmState, nodeAccessLevelParent);

				// Unit stays null when the ESI gave no unit or its text has no entry in
				// EcUnitMapping.
				IUnit unit = null;
				if (m_esiInfo.ContainsKey(esiLookupKey)) {
					var unitString = m_esiInfo[esiLookupKey].Unit;
					if (unitString != null)
						EcUnitMapping.TryMapUnit(unitString, out unit);
				}

				// String and hex-display parameters carry no min or max; all others become double
				// parameters with ESI limits.
				if (cliEtParm.IsString || cliEtParm.IsHexDisplay) {
					parameters.Add(CreateParamString(cliEtParm, writeAccess, humanReadableName, parentDesc, unit));
				} else {
					parameters.Add(CreateParamDouble(cliEtParm, writeAccess, humanReadableName, parentDesc, unit));
				}
				lastAddedIndex = cliEtParm.Index;
			}

			return parameters;
		}

		private IEcParameter<string> CreateParamString(cliIEtherCatParameter parameter, IWriteAccessProvider writeAccessProvider, string name, string parentDesc = null, IUnit unit = null) {
			// Splits "Parent^@^Child" into parentDesc "Parent" and name "Child", replacing the
			// parentDesc passed in.
			if ((parameter.Subindex == 0) && (name.Contains(ECAT_SUBITEM_DELIM))) {
				var strSplit = name.Split(new[] { ECAT_SUBITEM_DELIM }, StringSplitOptions.None);
				parentDesc = strSplit[0];
				name = strSplit[1];
				return new EcParameterString(parameter, writeAccessProvider, name, parentDesc, unit);
			}

			return new EcParameterString(parameter, writeAccessProvider, name, parentDesc, unit);
		}

		private IEcParameter<double> CreateParamDouble(cliIEtherCatParameter parameter, IWriteAccessProvider writeAccessProvider, string name, string parentDesc = null, IUnit unit = null) {
			var key = $"{parameter.Index:X4} {parameter.Subindex}";
			double? min = null;
			double? max = null;
			if (m_esiInfo.ContainsKey(key)) {
				// Trims '#' and 'x' from both ends, so "#x00FF" becomes "00FF" before hex
				// conversion.
				var rawMin = m_esiInfo[key].Min?.Trim(new char[] { '#', 'x' });
				var rawMax = m_esiInfo[key].Max?.Trim(new char[] { '#', 'x' });

				min = ConvertHexStringToNumber(parameter, rawMin);
				max = ConvertHexStringToNumber(parameter, rawMax);
			}

			if ((parameter.Subindex == 0) && (name.Contains(ECAT_SUBITEM_DELIM))) {
				var strSplit = name.Split(new[] { ECAT_SUBITEM_DELIM }, StringSplitOptions.None);
				parentDesc = strSplit[0];
				name = strSplit[1];
				return new EcParameterDouble(parameter, writeAccessProvider, name, parentDesc, min, max, unit);
			}

			return new EcParameterDouble(parameter, writeAccessProvider, name, parentDesc, min, max, unit);
		}

		/// <summary>
		/// Returns null for blank text or a parameter size other than 1, 2 or 4 bytes. The decoded
		/// bytes are first resized to the parameter size, truncating extra bytes or padding with
		/// zeros, so BitConverter has exactly the bytes it reads. IsSigned chooses the signed or
		/// unsigned read.
		/// </summary>
		private double? ConvertHexStringToNumber(cliIEtherCatParameter parameter, string num) {
			if (!string.IsNullOrWhiteSpace(num)) {
				var bytes = HexHelper.HexToByteArray(num);

				if (bytes.Length != parameter.Size)
					System.Array.Resize(ref bytes, (int)parameter.Size);

				switch (parameter.Size) {
				case 1:
					if (!parameter.IsSigned)
						return bytes[0];
					// The sbyte cast reinterprets the byte, so 0xFF reads as -1 rather than 255.
					return (sbyte)bytes[0];

				case 2:
					if (!parameter.IsSigned)
						return BitConverter.ToUInt16(bytes);
					return BitConverter.ToInt16(bytes);
				case 4:
					if (!parameter.IsSigned)
						return BitConverter.ToUInt32(bytes);
					return BitConverter.ToInt32(bytes);
				default:
					break;
				}
			}

			return null;
		}
	}
}
