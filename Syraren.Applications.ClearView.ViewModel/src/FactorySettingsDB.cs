/*
 * Reads a tuning database from an XML file next to the application and writes its values into a
 * node's parameters. A caller first selects a section with one of the Lookup methods. Each lookup
 * clears the stored selection (hardware platform, firmware version, power level, SK flag, series
 * resistance) and then sets whichever of these its overload supplies. FactoryItemsElement or
 * ModelItemsElement then returns an element under that section. LoadNodeFromElement applies that
 * element's attributes, followed by any platform, firmware and power-level child overrides. Each
 * attribute is matched to a node parameter by its description with spaces removed, and its text
 * decides how the value is converted.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Xml;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Numerics;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Handles connection to the factory settings database, currently XML and
    /// node management.
    /// </summary>
    internal sealed class FactorySettingsDB
    {
        #region const string XML_EL_NODE_ROOT

        // motor XML data
        private const string MTR_XML_EL_ROOT = "/TuningDB";
        private const string MTR_XML_EL_INFO = "/TuningDB/DBinfo";
        private const string MTR_XML_AT_REVISION = "Revision";
        /// <summary>
        /// Motor entries are picked by their Motor attribute under this path; core entries use the
        /// same attribute name under MTR_XML_EL_CORE.
        /// </summary>
        private const string MTR_XML_EL_MTR = "/TuningDB/Keys/Key";
        private const string MTR_XML_AT_MTR_ATTR = "Motor";
        /// <summary>
        /// Power-level elements are named with this prefix plus the level number, with _SK appended
        /// when the SK flag is set, for example PWR2_SK.
        /// </summary>
        private const string MTR_XML_EL_PWR_LVL = "PWR";
        private const string MTR_XML_EL_MTR_FACTORY = "Factory";
        /// <summary>
        /// Platform and firmware override children are likewise named by prefix plus number, for
        /// example CPHW3 or CPFW12.
        /// </summary>
        private const string MTR_XML_EL_HW_PLAT_ROOT = "CPHW";
        private const string MTR_XML_EL_FW_VER_ROOT = "CPFW";

        // core XML data
        private const string MTR_XML_EL_CORE = "/TuningDB/Cores/Key";
        private const string MTR_XML_EL_MTR_MDL = "Model";

        #endregion

        #region fields

        private readonly XmlDocument m_xmlDoc;
        /// <summary>
        /// The section chosen by the last LookupMotor or LookupCore call. It is null when that
        /// lookup found nothing, which makes both element properties return null.
        /// </summary>
        private XmlNode m_section;
        private bool m_isSk;
        /// <summary>
        /// Series resistance affects only FactoryItemsElement, where a non-blank value replaces the
        /// Factory child name under the power-level element.
        /// </summary>
        private string m_seriesRes = string.Empty;
        /// <summary>
        /// A value of -1 in these three fields means none was given for the current section, which
        /// switches the matching override step off.
        /// </summary>
        private int m_hwPlatform = -1;
        private int m_fwVersion = -1;
        private int m_pwrLevel = -1;

        #endregion

        #region constructors

        /// <summary>
        /// Constructor. Loads the local factory settings file, logging an
        /// error if it cannot be loaded.
        /// </summary>
        public FactorySettingsDB()
        {
            // Setting XmlResolver to null stops the document from fetching external resources,
            // such as DTDs or entities, referenced by the file.
            m_xmlDoc = new XmlDocument { XmlResolver = null };
            try
            {
                // The file name is appended directly to the application base directory, so the
                // file must sit beside the executable.
                m_xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "Syraren Factory Params.xml");
            }
            catch (Exception ex)
            {
                // A missing or malformed file is logged rather than thrown. IsReady then stays
                // false, and the empty document makes every lookup return false and every element
                // property return null.
                TekLogger.LogError(ex);
                return;
            }

            IsReady = true;
        }

        #endregion

        #region properties

        /// <summary>
        /// Indicates whether the fsettings database is ready to be
        /// accessed.
        /// </summary>
        public bool IsReady { get; private set; }

        #endregion

        #region methods

        /// <summary>
        /// Returns the given value as an XPath string literal.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            // Any value without a double quote is wrapped in double quotes. This includes null,
            // which concatenates as empty.
            if (value == null || !value.Contains("\""))
            {
                return "\"" + value + "\"";
            }

            // A value that contains double quotes but no single quote is wrapped in single quotes
            // instead.
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }

            // With both quote kinds present, XPath has no escape sequence, so the value is split
            // at each double quote and rebuilt with concat: a"b'c becomes concat("a", '"', "b'c").
            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }

        /// <summary>
        /// Returns true if given string is found in the XML
        /// file.
        /// </summary>
        /// <param name="keyStr">the string to lookup in XML</param>
        public bool LookupMotor(string keyStr)
        {
            // Every lookup starts by clearing the selection, so a platform, firmware version or
            // power level from an earlier lookup never carries over into this section.
            m_hwPlatform = -1;
            m_fwVersion = -1;
            m_pwrLevel = -1;
            m_isSk = false;
            m_seriesRes = string.Empty;

            // The key is quoted through ToXPathLiteral. For key X1 the expression is
            // /TuningDB/Keys/Key[@Motor="X1"], and the first matching Key is taken.
            var xPath = MTR_XML_EL_MTR + "[@" + MTR_XML_AT_MTR_ATTR + "=" + ToXPathLiteral(keyStr) + "]";
            m_section = m_xmlDoc.SelectSingleNode(xPath);

            // m_section is replaced even when the lookup fails, so a failed lookup drops the
            // previously selected section.
            return m_section != null;
        }

        /// <summary>
        /// Returns the Parameters definition element, presuming
        /// a successful preceding call to LookupMotor().
        /// </summary>
        public XmlNode FactoryItemsElement
        {
            get
            {
                // Without a power level, the Factory child is used. With one, the path goes
                // through the power-level element and ends in Factory, or in the series-resistance
                // name if that is set. Level 2 with SK and no series resistance gives
                // PWR2_SK/Factory; with series resistance R5 it gives PWR2_SK/R5.
                var path = m_pwrLevel < 0
                    ? MTR_XML_EL_MTR_FACTORY
                    : string.IsNullOrWhiteSpace(m_seriesRes)
                        ? $"{MTR_XML_EL_PWR_LVL}{m_pwrLevel}{(m_isSk ? "_SK" : string.Empty)}/" + MTR_XML_EL_MTR_FACTORY
                        : $"{MTR_XML_EL_PWR_LVL}{m_pwrLevel}{(m_isSk ? "_SK" : string.Empty)}/" + m_seriesRes;
                // The path is relative to the looked-up section. The result is null when no lookup
                // succeeded or when the child is absent.
                return m_section?.SelectSingleNode(path);
            }
        }

        /// <summary>
        /// Loads attributes into the given Node from the factory database
        /// element. Attempts to load attributes that match the element's attribute
        /// names we find in motor settings database.
        /// </summary>
        public bool LoadNodeFromElement(INode node, XmlNode theElement)
        {
            string path;
            // The base element's attributes are applied first. Each override set is then applied
            // on top in a fixed order: platform, then firmware, then power level. When names
            // clash, the last one applied wins.
            var retVal = LoadNodeFromElementProc(node, theElement);

            //apply any hardware platform specific settings
            if (m_hwPlatform >= 0)
            {
                // Override children are searched inside the element passed in, not inside the
                // section. Platform 3 looks for a child named CPHW3.
                path = MTR_XML_EL_HW_PLAT_ROOT + m_hwPlatform;
                var elemPlat = theElement?.SelectSingleNode(path);
                // A missing override child is skipped and leaves the result unchanged. Only
                // unmatched attributes inside a child that exists turn the result false.
                if (elemPlat != null)
                {
                    retVal &= LoadNodeFromElementProc(node, elemPlat);
                }
            }

            //apply any firmware version specific settings
            if (m_fwVersion >= 0)
            {
                path = MTR_XML_EL_FW_VER_ROOT + m_fwVersion;
                var elemPlat = theElement?.SelectSingleNode(path);
                if (elemPlat != null)
                {
                    retVal &= LoadNodeFromElementProc(node, elemPlat);
                }
            }

            //apply power level overrides
            if (m_pwrLevel >= 0)
            {
                // The same power-level name used by FactoryItemsElement is searched here as a
                // child of the given element, for example PWR2 or PWR2_SK.
                path = MTR_XML_EL_PWR_LVL + m_pwrLevel + (m_isSk ? "_SK" : string.Empty);
                var elemPlat = theElement?.SelectSingleNode(path);
                if (elemPlat != null)
                {
                    retVal &= LoadNodeFromElementProc(node, elemPlat);
                }
            }

            // True only if the base element was non-null and every attribute of every applied
            // element matched some node parameter.
            return retVal;
        }

        /// <summary>
        /// Loads attributes into the given Node from the factory database
        /// element. Attempts to load attributes that match the element's attribute
        /// names we find in motor settings database.
        /// </summary>
        private static bool LoadNodeFromElementProc(INode node, XmlNode theElement)
        {
            // A null node or element counts as failure. This is how a null element passed to
            // LoadNodeFromElement makes the whole call return false.
            if (node == null || theElement == null)
            {
                return false;
            }

            var retVal = true;

            // For each attribute in the XML element, find a corresponding
            // param and set it properly. We will log a warning if we hit something
            // we don't know about, but will ignore and keep going anyway...
            for (var i = 0; i < theElement.Attributes.Count; i++)
            {
                // inStore records whether any parameter description matched this attribute. It
                // becomes true even when the value could not be applied and a message box was
                // shown instead.
                var inStore = false;
                foreach (var par in node.NodeParameters)
                {
                    // Descriptions are compared with spaces removed and case ignored, so a
                    // parameter described as Max Speed matches an attribute named maxspeed. The
                    // first match ends the search for that attribute.
                    if (!par.Description.Replace(" ", string.Empty).
                        Equals(theElement.Attributes[i].Name, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    //special types
                    var valStr = theElement.Attributes[i].InnerText.ToUpper(CultureInfo.InvariantCulture);
                    // A value containing :S sets bits: the remaining text is read as hex and OR-ed
                    // into the parameter's current raw value. With a current value of 0x01 and the
                    // text 10:S, the request is 0x11.
                    if (valStr.Contains(":S", StringComparison.InvariantCultureIgnoreCase))
                    {
                        valStr = valStr.Replace(":S", "", StringComparison.InvariantCultureIgnoreCase); //trim it off so that we can convert it
                        if (par is IBitFieldParam bfParS)
                        {
                            // Convert.ToInt64 with base 16 throws on text that is not hex, and
                            // nothing in this method catches it.
                            var bits = Convert.ToInt64(valStr, 16);
                            var byteArr = bfParS.ValueRaw;
                            // The raw bytes are padded with zeros or cut to eight so BitConverter
                            // can read them as one Int64. Bytes beyond the eighth are lost, and
                            // the value written back is always eight bytes long.
                            Array.Resize(ref byteArr, 8); //throws away stray bits
                            var newValue = BitConverter.ToInt64(byteArr) | bits;
                            bfParS.ValueSetRequest(BitConverter.GetBytes(newValue));
                        }
                        else
                        {
                            App.ShowMessageBox(new MessageBoxParamGroup("LoadNodeFromElement: Could not update "
                                                                    + theElement.Attributes[i].Name + " <= "
                                                                    + theElement.Attributes[i].InnerText,
                                "Error Applying Factory Settings!",
                                MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                        }

                        inStore = true;
                        break;
                    }

                    // :C clears bits instead: the hex mask is inverted and AND-ed in. A current
                    // value of 0x11 with the text 10:C becomes 0x01.
                    if (valStr.Contains(":C", StringComparison.InvariantCultureIgnoreCase))
                    {
                        valStr = valStr.Replace(":C", "", StringComparison.InvariantCultureIgnoreCase); //trim it off so that we can convert it
                        if (par is IBitFieldParam bfParC)
                        {
                            var bits = Convert.ToInt64(valStr, 16);
                            var byteArr = bfParC.ValueRaw;
                            Array.Resize(ref byteArr, 8); //throws away stray bits
                            var newValue = BitConverter.ToInt64(byteArr) & ~bits;
                            bfParC.ValueSetRequest(BitConverter.GetBytes(newValue));
                        }
                        else
                        {
                            App.ShowMessageBox(new MessageBoxParamGroup("LoadNodeFromElement: Could not update "
                                                                    + theElement.Attributes[i].Name + " <= "
                                                                    + theElement.Attributes[i].InnerText,
                                "Error Applying Factory Settings!",
                                MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                        }

                        inStore = true;
                        break;
                    }

                    //Handle Hexadecimal entries (strings)
                    if (!double.TryParse(valStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _))
                    {
                        // Text that does not parse as a number is treated as hex for bit-field
                        // parameters, or taken as-is for string parameters. In both cases the text
                        // is already upper-cased. Digit-only text such as 12 parses as a number
                        // and goes to the numeric branch instead.
                        if (par is IBitFieldParam bfParH)
                        {
                            bfParH.ValueSetRequest(HexHelper.HexToByteArray(valStr));
                        }
                        else if (par is IParameter<string> stringParam)
                        {
                            stringParam.ValueSetRequest(valStr);
                        }
                        else
                        {
                            App.ShowMessageBox(new MessageBoxParamGroup("LoadNodeFromElement: Could not update "
                                                                    + theElement.Attributes[i].Name + " <= "
                                                                    + theElement.Attributes[i].InnerText,
                                "Error Applying Factory Settings!",
                                MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                        }

                        inStore = true;
                        break;
                    }

                    //if we have numerical data
                    if (double.TryParse(valStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _))
                    {
                        //see if we have a double parameter
                        if (par is INodeParameter<double> doubleParam &&
                            double.TryParse(valStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var newDbl))
                        {
                            //Handle special exceptions
                            if (doubleParam.ParamKey == ParameterKeys.kParamMotManualVelTarget ||
                                doubleParam.ParamKey == ParameterKeys.kParamMotPositionSetting) //VEL in RPM needs to be converted to REV/SEC
                            {
                                // Manual velocity target and position setting values are scaled by
                                // the node's max motor speed: the value is multiplied by that
                                // speed and divided by 60. For example, 30 with a max speed of 120
                                // gives 60. Without that parameter nothing is written, and the
                                // message box is shown.
                                if (node.TryGetParam(
                                    ParameterKeys.SpeedLimit,
                                    out IParameter<int> speedLimit))
                                {
                                    doubleParam.ValueSetRequest(newDbl * speedLimit.Value / 60);
                                }
                                else
                                {
                                    App.ShowMessageBox(new MessageBoxParamGroup("LoadNodeFromElement: Could not update "
                                                                            + theElement.Attributes[i].Name + " <= "
                                                                            + theElement.Attributes[i].InnerText,
                                        "Error Applying Factory Settings!",
                                        MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                                }
                            }
                            else
                            {
                                doubleParam.ValueSetRequest(newDbl);
                            }
                        }
                        else if (par is IParameter<int> intParam &&
                                 int.TryParse(valStr, out var newInt))
                        {
                            intParam.ValueSetRequest(newInt);
                        }
                        else if (par is IParameter<uint> uintParam &&
                                 uint.TryParse(valStr, out var newUInt))
                        {
                            uintParam.ValueSetRequest(newUInt);
                        }
                        else if (par is IParameter<ushort> ushortParam &&
                                 ushort.TryParse(valStr, out var newUShort))
                        {
                            ushortParam.ValueSetRequest(newUShort);
                        }
                        else
                        {
                            // Reached when the parameter is none of the handled numeric types, or
                            // when the text does not parse as that type. Examples are 1.5 for an
                            // int parameter or -1 for a uint one.
                            App.ShowMessageBox(new MessageBoxParamGroup("LoadNodeFromElement: Could not update "
                                                                    + theElement.Attributes[i].Name + " <= "
                                                                    + theElement.Attributes[i].InnerText,
                                "Error Applying Factory Settings!",
                                MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                        }

                        // The attribute still counts as stored here, so a conversion failure is
                        // reported only through the message box and does not make the result
                        // false.
                        inStore = true;
                        break;
                    }

                    App.ShowMessageBox(new MessageBoxParamGroup("LoadNodeFromElement: Could not update "
                                                            + theElement.Attributes[i].Name + " <= "
                                                            + theElement.Attributes[i].InnerText,
                        "Error Applying Factory Settings!",
                        MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                    break;
                }

                // One unmatched attribute makes the whole element report false, but the loop still
                // continues with the remaining attributes.
                retVal &= inStore;

                // Log if not known for debugging purposes
                if (!inStore) //Shouldn't get here
                {
                    // Only attributes whose name matched no parameter description reach this
                    // warning.
                    TekLogger.LogWarn("LoadNodeFromElementProc: Warning not updated: "
                                      + theElement.Attributes[i].Name + " = " + theElement.Attributes[i].InnerText);
                }
            } //end for

            return retVal;
        }

        /// <summary>
        /// Returns true for a successful lookup of the given 
        /// string in the XML file.
        /// </summary>
        /// <param name="coreCodeStr">the string to lookup in XML</param>
        public bool LookupCore(string coreCodeStr)
        {
            m_hwPlatform = -1;
            m_fwVersion = -1;
            m_pwrLevel = -1;
            m_isSk = false;
            m_seriesRes = string.Empty;

            // Same query shape as LookupMotor but under the Cores path, for example
            // /TuningDB/Cores/Key[@Motor="C7"].
            var xPath = MTR_XML_EL_CORE + "[@" + MTR_XML_AT_MTR_ATTR + "=" + ToXPathLiteral(coreCodeStr) + "]";
            m_section = m_xmlDoc.SelectSingleNode(xPath);

            return m_section != null;
        }

        /// <summary>
        /// Aggregated lookup for case that we do have a hw platform.
        /// </summary>
        public bool LookupMotorWithHW(string keyStr, uint hwPlatform)
        {
            var retVal = LookupMotor(keyStr);
            // Set after LookupMotor because that call resets m_hwPlatform to -1. The platform is
            // stored even when the lookup failed.
            m_hwPlatform = (int)hwPlatform;
            return retVal;
        }

        /// <summary>
        /// Returns the core elements parameters definition element, presuming
        /// a successful preceding call to LookupCore().
        /// </summary>
        public XmlNode ModelItemsElement
        {
            get
            {
                var retVal = MTR_XML_EL_MTR_MDL;
                // Returns the Model child of the section picked by LookupCore, or null if none was
                // found. Power level and series resistance play no part here.
                return m_section?.SelectSingleNode(retVal);
            }
        }

        public uint? FileRevision
        {
            get
            {
                // The revision is read from the DBinfo element's Revision attribute each time the
                // property is read. Null means the root, the info element or the attribute is
                // missing. A non-numeric revision makes Convert.ToUInt32 throw.
                var elRoot = m_xmlDoc.SelectSingleNode(MTR_XML_EL_ROOT);
                if (elRoot != null)
                {
                    var elInfo = elRoot.SelectSingleNode(MTR_XML_EL_INFO);
                    if (elInfo != null)
                    {
                        var attRev = elInfo.Attributes[MTR_XML_AT_REVISION];
                        if (attRev != null)
                        {
                            return Convert.ToUInt32(attRev.Value, CultureInfo.InvariantCulture);
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Aggregated lookup for case that we do have a power level.
        /// </summary>
        public bool LookupCoreWithPowerLevel(string coreStr, int pwrLevel, bool isSK)
        {
            var retVal = LookupCore(coreStr);
            // Assigned after LookupCore because that call clears the power level and the SK flag.
            // FactoryItemsElement and LoadNodeFromElement then both use these values.
            m_pwrLevel = pwrLevel;
            m_isSk = isSK;
            return retVal;
        }

        /// <summary>
        /// Aggregated lookup for case we have power level and series resistance.
        /// </summary>
        public bool LookupCoreWithPowerLevelSeriesRes(string coreStr, int pwrLevel, bool isSK, string seriesRes)
        {
            var retVal = LookupCore(coreStr);
            m_pwrLevel = pwrLevel;
            m_isSk = isSK;
            // Series resistance changes only the path built by FactoryItemsElement;
            // LoadNodeFromElement does not use it.
            m_seriesRes = seriesRes;
            return retVal;
        }

        #endregion

        /// <summary>
        /// Aggregated lookup for case that we do have a firmware version
        /// </summary>
        public bool LookupMotorWithFW(string keyStr, int fwVersion)
        {
            var retVal = LookupMotor(keyStr);
            // Set after LookupMotor, which resets it to -1. Any value of zero or more turns on the
            // CPFW override step in LoadNodeFromElement.
            m_fwVersion = fwVersion;
            return retVal;
        }
    }
}
