/*
 * Looks up a motor or core entry in an XML tuning database loaded from an embedded resource and
 * copies attribute values from chosen elements into a node's parameters. A Lookup method must run
 * first. Each one clears the hardware platform, firmware version, power level, SK flag and series
 * resolution, then selects the matching Key element as the current section, and its variants set
 * one or more of those selectors. FactoryItemsElement and ModelItemsElement pick a child of that
 * section. LoadNodeFromElement applies an element's attributes plus any sub-elements the selectors
 * choose, matching each attribute name to a parameter key with spaces removed and letting its text
 * decide between a bit set, bit clear, string or numeric request.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    ///     This class handles loading XML params for factory settings based on the node's model number.
    ///     
    ///     The DB file needs to be linked into the build process in the following way:
    ///     - Necessary Dependencies (Adding the XML File)
    ///         - Right click on Resources.Designer.cs -> Edit Properties
    ///         - Open Resx File -> add existing file -> TuningDB.xml
    ///     - Enabling Access to Resource File
    ///         - Open Resources.Designer.cs
    ///         - Navigate to the first code block in the class
    ///         - Add a function to return the string for the DB (generic word for function is recommended)
    ///
    /// This class handles:
    /// 1. Loading XML Nodes from a database (file) inside CV that is the same as TuningDB.xml inside Clearpath System Manager.
    /// 2. Passing back XML Nodes to a method from ClearView.xaml.cs
    /// 
    /// Entire file is handled based on what version of firmware + hardware is being connected to.
    /// </summary>
    internal sealed class FactorySettingsDB
    {
        // XML root element names
        private const string MTR_XML_EL_ROOT = "/TuningDB";
        /// <summary>
        /// Used as an absolute path, so it resolves from the document root whichever node it is
        /// selected from.
        /// </summary>
        private const string MTR_XML_EL_INFO = "/TuningDB/DBinfo";

        // XML Element Attribute names
        private const string MTR_XML_AT_REVISION = "Revision";

        // XML paths to get to certain elements
        private const string MTR_XML_EL_MTR = "/TuningDB/Keys/Key";

        // XML attribute names
        private const string MTR_XML_AT_MTR_ATTR = "Motor";

        // Power level strings
        private const string MTR_XML_EL_PWR_LVL = "PWR"; // Gen 1 Digital
        private const string MTR_XML_EL_MTR_FACTORY = "Factory";

        // Extra layers of configuration
        private const string MTR_XML_EL_HW_PLAT_ROOT = "CPHW"; // HW Platform component number
        private const string MTR_XML_EL_FW_VER_ROOT = "CPFW"; // Firmware Version of components

        // Core
        private const string MTR_XML_EL_CORE = "/TuningDB/Cores/Key";
        // Core has both Power levels entries, and the model items
        private const string MTR_XML_EL_MTR_MDL = "Model";

        /// <summary>
        /// Parsed once in the constructor and only read afterwards; every lookup shares it.
        /// </summary>
        private readonly XmlDocument m_xmlDoc;
        /// <summary>
        /// Key element chosen by the latest Lookup call, or null when none matched;
        /// FactoryItemsElement and ModelItemsElement read from it.
        /// </summary>
        private XmlNode m_section;

        // Loads the XML document from the embedded resource
        public FactorySettingsDB()
        {
            m_xmlDoc = new XmlDocument();
            // LoadXml throws on malformed XML, so IsReady is set only after the document has
            // parsed.
            m_xmlDoc.LoadXml(ViewModel.Properties.Resources.Syraren_Factory_Params);
            IsReady = true;
        }

        public bool IsReady { get; private set; }

        // lookup the motor node based on its model number string
        private bool m_isSk;
        /// <summary>
        /// These selectors use -1 or empty to mean "not chosen"; every Lookup resets them, and the
        /// Lookup variants set them afterwards.
        /// </summary>
        private string m_seriesRes = string.Empty;
        private int m_hwPlatform = -1;
        private int m_fwVersion = -1;
        private int m_pwrLevel = -1;
        /// <summary>
        /// Selects the first Keys/Key element whose Motor attribute equals keyStr, returning false
        /// and leaving m_section null when none matches.
        /// </summary>
        public bool LookupMotor(string keyStr)
        {
            m_hwPlatform = -1;
            m_fwVersion = -1;
            m_pwrLevel = -1;
            m_isSk = false;
            m_seriesRes = string.Empty;
            var xpath = $"{MTR_XML_EL_MTR}[@{MTR_XML_AT_MTR_ATTR}=\"{keyStr}\"]";
            m_section = m_xmlDoc.SelectSingleNode(xpath);
            return (m_section != null);
        }

        /// <summary>
        ///     Get the factory items element, for the power level and series resolution set.
        ///     Without a power level the factory element of the section is returned. With a power level
        ///     the path is PWR{pwrLvl}[_SK]/Factory, or PWR{pwrLvl}[_SK]/{seriesRes} if a series resolution is set.
        /// </summary>
        public XmlNode FactoryItemsElement
        {
            get
            {
                // Example: power level -1 gives "Factory"; level 2 with SK and no series
                // resolution gives "PWR2_SK/Factory"; level 2 without SK and series resolution "R"
                // gives "PWR2/R". The path is relative to the current section.
                var forPwrLvl = m_pwrLevel < 0
                    ? $"{MTR_XML_EL_MTR_FACTORY}"
                    : string.IsNullOrWhiteSpace(m_seriesRes)
                        ? $"{MTR_XML_EL_PWR_LVL}{m_pwrLevel}{(m_isSk ? "_SK" : string.Empty)}/{MTR_XML_EL_MTR_FACTORY}"
                        : $"{MTR_XML_EL_PWR_LVL}{m_pwrLevel}{(m_isSk ? "_SK" : string.Empty)}/{m_seriesRes}";
                var xpath = $@"{forPwrLvl}";
                // Null when no lookup has matched or when the section lacks that child.
                var factDataEl = m_section?.SelectSingleNode(xpath);
                return factDataEl;
            }
        }

        // Load params into a node based on the attributes of the given xml element
        public bool LoadNodeFromElement(INode node, XmlNode theElement)
        {
            // Load Params
            var ret = LoadNodeFromElementProc(node, theElement);
            // Load Params for HW Revision
            if (m_hwPlatform >= 0)
            {
                // Sub-elements are applied after the base attributes, in HW, FW, then power-level
                // order. For a parameter named at several levels, the later level's request is
                // issued last. A selector whose sub-element is absent is skipped and leaves the
                // result unchanged.
                var subPath = $"{ MTR_XML_EL_HW_PLAT_ROOT}{m_hwPlatform}";
                var subChkEl = theElement?.SelectSingleNode(subPath);
                if (subChkEl!=null)
                {
                    ret &= LoadNodeFromElementProc(node, subChkEl);
                }
            }
            // Load Params for FW Version
            if (m_fwVersion >= 0)
            {
                var subPath = $"{ MTR_XML_EL_FW_VER_ROOT}{m_fwVersion}";
                var subChkEl = theElement?.SelectSingleNode(subPath);
                if (subChkEl != null)
                {
                    ret &= LoadNodeFromElementProc(node, subChkEl);
                }
            }
            // Load Params for PowerLevel
            if (m_pwrLevel >= 0)
            {
                // Here the power-level element sits directly under theElement, for example
                // PWR2_SK, whereas FactoryItemsElement descends one more level below it.
                var subPath = $"{MTR_XML_EL_PWR_LVL}{m_pwrLevel}{(m_isSk ? "_SK" : string.Empty)}";
                var subChkEl = theElement?.SelectSingleNode(subPath);
                if (subChkEl != null)
                {
                    ret &= LoadNodeFromElementProc(node, subChkEl);
                }
            }

            // False when node or theElement is null, or when any attribute at any applied level
            // named no parameter.
            return ret;
        }

        /// <summary>
        /// For each attribute, scans the node's parameters for the first whose key without spaces
        /// equals the attribute name exactly and case-sensitively. It issues at most one value
        /// request per attribute, then stops scanning. ret ends false if any attribute matched no
        /// parameter, while conversion failures show an error box but still count as found.
        /// </summary>
        private bool LoadNodeFromElementProc(INode node, XmlNode theElement)
        {
            if ((node == null) || (theElement == null))
                return false;
            
            var ret = true;
            for (var index = 0; index < theElement.Attributes.Count; index++)
            {
                var bFound = false;
                // node must also implement IParamCollection, or this cast throws
                // InvalidCastException.
                foreach (var param in ((IParamCollection) node).Parameters)
                {
                    if (param.Key.Replace(" ", string.Empty).Equals(theElement.Attributes[index].Name))
                    {
                        string valToSend;
                        // A ":S" suffix sets bits on top of the current hex value: current 0x10
                        // with attribute "4:S" gives 0x10 | 0x4 = 0x14, sent as "0x14".
                        if (theElement.Attributes[index].InnerText.ToUpper().Contains(":S", StringComparison.InvariantCultureIgnoreCase)) // have a bit set request
                        {
                            valToSend = theElement.Attributes[index].InnerText.ToUpper().Replace(":S", "", StringComparison.InvariantCultureIgnoreCase);
                            if (param is IBitFieldParam param1)
                            {
                                var val = Convert.ToInt64(valToSend, 16);
                                var finVal = Convert.ToInt64(param1.Value, 16) | val;
                                var sFinVal = $"0x{finVal:X}";
                                param1.ValueSetRequest(sFinVal);
                            }
                            else
                            {
                                var asp = new MessageBoxParamGroup($"LoadNodeFromElement: Could not update {theElement.Attributes[index].Name} <= {theElement.Attributes[index].InnerText}",
                                    "Error Applying Factory Settings!", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                                App.ShowMessageBox(asp);
                            }

                            bFound = true;
                            break;
                        }
                        
                        // A ":C" suffix clears bits: current 0x14 with "4:C" gives 0x14 & ~0x4 =
                        // 0x10, sent as "0x10". It is checked after ":S", so text containing both
                        // is handled as a set.
                        if (theElement.Attributes[index].InnerText.ToUpper().Contains(":C", StringComparison.InvariantCultureIgnoreCase)) // do a bit clear
                        {
                            valToSend = theElement.Attributes[index].InnerText.ToUpper().Replace(":C", "", StringComparison.InvariantCultureIgnoreCase);
                            if (param is IBitFieldParam param1)
                            {
                                var val = Convert.ToInt64(valToSend, 16);
                                var finVal = Convert.ToInt64(param1.Value, 16) & ~val;
                                var sFinVal = $"0x{finVal:X}";
                                param1.ValueSetRequest(sFinVal);
                            }
                            else
                            {
                                var asp = new MessageBoxParamGroup($"LoadNodeFromElement: Could not update {theElement.Attributes[index].Name} <= {theElement.Attributes[index].InnerText}",
                                    "Error Applying Factory Settings!", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                                App.ShowMessageBox(asp);
                            }

                            bFound = true;
                            break;
                        }
                        // Text that does not parse as an invariant-culture number is sent
                        // uppercased to a bit-field or string parameter, so "abc" arrives as
                        // "ABC". Any other parameter type gets the error box.
                        if (!double.TryParse(theElement.Attributes[index].InnerText.ToUpper(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _))
                        {
                            if (param is IBitFieldParam param1)
                            {
                                param1.ValueSetRequest(theElement.Attributes[index].InnerText.ToUpper());
                            }
                            else
                            {
                                if (param is IParameter<string> param2)
                                {
                                    param2.ValueSetRequest(theElement.Attributes[index].InnerText.ToUpper());
                                }
                                else
                                {
                                    var asp = new MessageBoxParamGroup($"LoadNodeFromElement: Could not update {theElement.Attributes[index].Name} <= {theElement.Attributes[index].InnerText}",
                                        "Error Applying Factory Settings!", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                                    App.ShowMessageBox(asp);
                                }
                            }

                            bFound = true;
                            break;
                        }

                        // Numeric text tries double, then int, uint and ushort parameters, in that
                        // order. "1.5" parses as a number, but only a double parameter accepts it,
                        // so an int parameter ends at the error box.
                        if (double.TryParse(theElement.Attributes[index].InnerText.ToUpper(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _))
                        {
                            if (param is IParameter<double> param1 &&
                                double.TryParse(theElement.Attributes[index].InnerText.ToUpper(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var val))
                            {
                                // The speed limit is rescaled by the node's VELOCITY_REF_COMMANDED
                                // parameter: 3000 with that parameter at 6400 gives 3000 * 6400 /
                                // 60 = 320000 requested. Without that int parameter, the error box
                                // is shown and nothing is sent.
                                if (param1.ParameterKey ==
                                    sFndCLIWrapper.ParameterKeys.SPEED_LIMIT)
                                {
                                    if (((IParamCollection) node).TryGetParam(sFndCLIWrapper.ParameterKeys.VELOCITY_REF_COMMANDED,
                                        out IParameter<int> velRefCtRev))
                                    {
                                        var rpmData = val * velRefCtRev.Value / 60.0;
                                        param1.ValueSetRequest(rpmData);
                                    }
                                    else
                                    {
                                        var asp = new MessageBoxParamGroup($"LoadNodeFromElement: Could not update {theElement.Attributes[index].Name} <= {theElement.Attributes[index].InnerText}",
                                            "Error Applying Factory Settings!", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                                        App.ShowMessageBox(asp);
                                    }
                                }
                                else
                                {
                                    param1.ValueSetRequest(val);
                                }
                            }
                            else
                            {
                                if (param is IParameter<int> param2 &&
                                    int.TryParse(theElement.Attributes[index].InnerText.ToUpper(), out var val2))
                                {
                                    param2.ValueSetRequest(val2);
                                }
                                else
                                {
                                    if (param is IParameter<uint> param3 &&
                                        uint.TryParse(theElement.Attributes[index].InnerText.ToUpper(), out var val3))
                                    {
                                        param3.ValueSetRequest(val3);
                                    }
                                    else
                                    {
                                        if (param is IParameter<ushort> param4 &&
                                            ushort.TryParse(theElement.Attributes[index].InnerText.ToUpper(), out var val4))
                                        {
                                            param4.ValueSetRequest(val4);
                                        }
                                        else
                                        {
                                            var asp = new MessageBoxParamGroup($"LoadNodeFromElement: Could not update {theElement.Attributes[index].Name} <= {theElement.Attributes[index].InnerText}",
                                                "Error Applying Factory Settings!", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                                            App.ShowMessageBox(asp);
                                        }
                                    }
                                }
                            }

                            bFound = true;
                            break;
                        }
                        else
                        {
                            var asp = new MessageBoxParamGroup($"LoadNodeFromElement: Could not update {theElement.Attributes[index].Name} <= {theElement.Attributes[index].InnerText}",
                                "Error Applying Factory Settings!", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                            App.ShowMessageBox(asp);
                        }

                        // Only the first parameter with a matching key is used, so any further
                        // parameter sharing that key is not updated.
                        break;
                    }
                }

                // One unmatched attribute makes the whole call return false, though the remaining
                // attributes are still applied.
                ret &= bFound;
            }

            return ret;
        }

        /// <summary>
        ///     Lookup a core by its code
        /// </summary>
        /// <param name="coreCodeStr"></param>
        /// <returns></returns>
        public bool LookupCore(string coreCodeStr)
        {
            // Same reset-then-select as LookupMotor but over Cores/Key, so selectors from an
            // earlier lookup never carry over.
            m_hwPlatform = -1;
            m_fwVersion = -1;
            m_pwrLevel = -1;
            m_isSk = false;
            m_seriesRes = string.Empty;
            var xpath = $"{MTR_XML_EL_CORE}[@{MTR_XML_AT_MTR_ATTR}=\"{coreCodeStr}\"]";
            m_section = m_xmlDoc.SelectSingleNode(xpath);
            return (m_section != null);
        }

        /// <summary>
        ///     Lookup a motor with a given hardware platform
        /// </summary>
        /// <param name="keyStr"></param>
        /// <param name="hwPlatform"></param>
        /// <returns></returns>
        public bool LookupMotorWithHW(string keyStr, uint hwPlatform)
        {
            // The hardware platform is stored even when the motor lookup fails;
            // LoadNodeFromElement then looks for a child such as CPHW3 for platform 3.
            var ret = LookupMotor(keyStr);
            m_hwPlatform = (int) hwPlatform;
            return ret;
        }

        public XmlNode ModelItemsElement
        {
            get
            {
                // Model child of the current section; null when no lookup has matched.
                var xpath = $"{MTR_XML_EL_MTR_MDL}";
                if (m_section == null)
                {
                    return null;
                }

                return m_section.SelectSingleNode(xpath);
            }
        }

        /// <summary>
        /// Revision attribute of TuningDB/DBinfo as an unsigned number, or null when the root, the
        /// info element or the attribute is absent. Convert.ToUInt32 throws FormatException on
        /// non-numeric text.
        /// </summary>
        public uint? FileRevision
        {
            get
            {
                var revElem = m_xmlDoc.SelectSingleNode(MTR_XML_EL_ROOT);
                if (revElem != null)
                {
                    var dbInfoElem = revElem.SelectSingleNode(MTR_XML_EL_INFO);

                    if (dbInfoElem != null)
                    {
                        var attrib = dbInfoElem.Attributes[MTR_XML_AT_REVISION];
                        if (attrib != null)
                        {
                            return Convert.ToUInt32(attrib.Value);
                        }
                    }
                }

                return null;
            }
        }

        public bool LookupCoreWithPowerLevel(string coreStr, int pwrLevel, bool isSK)
        {
            var ret = LookupCore(coreStr);
            // The power level and SK flag are set after LookupCore has reset them, so they feed
            // both FactoryItemsElement and the power-level layer of LoadNodeFromElement.
            m_pwrLevel = pwrLevel;
            m_isSk=isSK;
            return ret;
        }

        public bool LookupCoreWithPowerLevelSeriesRes(string coreStr, int pwrLevel, bool isSK, string seriesRes)
        {
            var ret = LookupCore(coreStr);
            m_pwrLevel = pwrLevel;
            m_isSk = isSK;
            // The series resolution takes effect only with a non-negative power level; at level
            // -1, FactoryItemsElement ignores it.
            m_seriesRes = seriesRes;
            return ret;
        }

        public bool LookupMotorWithFW(string keyStr, int fwVersion)
        {
            var ret = LookupMotor(keyStr);
            // The firmware version selects a CPFW child, such as CPFW5 for version 5; a negative
            // value turns that layer off.
            m_fwVersion = fwVersion;
            return ret;
        }
    }
}
