/*
 * Loads one of two built-in torque tuning tables into an XML document and reads motor gain data
 * from it. The caller first calls LookupMotorWithPowerLevel to locate a motor's table node by core
 * type and power level. That node is then passed to the static readers, which count its entries or
 * fetch one entry's Kip, Kii or Kr value by index. A missing section yields 0. A missing or
 * malformed entry inside an existing section throws FormatException.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

using Syraren.Applications.ClearView.Model.Properties;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning
{
    /// <summary>A class for loading and querying the torque database (IN XML, FOR NOW)</summary>
    internal sealed class TorqueTuningDB
    {
        #region Constructors & Destructors
        /// <summary>
        /// Constructor
        /// </summary>
        public TorqueTuningDB(bool isEcOrIp)
        {
            m_xmlDoc = new XmlDocument();
            // The flag picks which embedded table is parsed. LoadXml throws on malformed XML, so
            // the constructor only completes, and IsReady only becomes true, once the whole table
            // has parsed.
            m_xmlDoc.LoadXml(isEcOrIp ? Resources.Syraren_Mtr_EC_Trq_Table : Resources.Syraren_Mtr_Trq_Table);
            IsReady = true;
        }
        #endregion

        #region Properties
        /// <summary>Is the torque database ready/structured correctly?</summary>
        public bool IsReady
        {
            get;
            private set;
        }
        #endregion

        #region Accessing Methods
        #region For Curves
        /// <summary>Get the total number of elements in the trq table</summary>
        public static int GetTrqTableSize(XmlNode section)
        {
            if (section != null)
            {
                // The section is expected to be the table node from LookupMotorWithPowerLevel, so
                // this counts only its direct trq children.
                XmlNodeList nodes = section.SelectNodes(MTR_XML_EL_MTR_TBL_ENTRY);
                return nodes.Count;
            }
            return 0;
        }

        /// <summary>
        /// Get a specific value within this section;
        /// If value doesn't exist, throw a custom exception
        /// </summary>
        public static int GetKip(long index, XmlNode section)
        {
            if (section != null)
            {
                // Fetch value
                string path = String.Format("{0}[@{1}=\"{2}\"]", MTR_XML_EL_MTR_TBL_ENTRY, MTR_XML_AT_INDEX, index);
                // The first trq child whose Index attribute equals the index as text is used; for
                // index 3 the path is trq[@Index="3"].
                XmlNode node = section.SelectSingleNode(path);
                if (node != null)
                {
                    // Validate formatting
                    XmlAttribute attr = node.Attributes[MTR_XML_AT_KIP];
                    // Only digit characters pass, so a sign, decimal point or space fails the
                    // check and throws FormatException instead of being parsed.
                    if (attr != null && attr.Value.All(char.IsNumber))
                        return Convert.ToInt32(attr.Value, CultureInfo.InvariantCulture);
                }
                // Corrupt/Missing
                throw new FormatException("TorqueTuningDB.Kip Corrupt or missing value: " + path);
            }
            // A null section means no table was found, so 0 is returned instead of throwing.
            return 0;
        }

        /// <summary>
        /// Get a specific value within this section;
        /// If value doesn't exist, throw a custom exception
        /// </summary>
        public static int GetKii(long index, XmlNode section)
        {
            if (section != null)
            {
                // Fetch value
                string path = String.Format("{0}[@{1}=\"{2}\"]", MTR_XML_EL_MTR_TBL_ENTRY, MTR_XML_AT_INDEX, index);
                XmlNode node = section.SelectSingleNode(path);
                if (node != null)
                {
                    // Validate formatting
                    XmlAttribute attr = node.Attributes[MTR_XML_AT_KII];
                    // Same digits-only rule as Kip, applied to the Kii attribute of the matched
                    // entry.
                    if (attr != null && attr.Value.All(char.IsNumber))
                        return Convert.ToInt32(attr.Value, CultureInfo.InvariantCulture);
                }
                // Corrupt/Missing
                throw new FormatException("TorqueTuningDB.Kip Corrupt or missing value: " + path);
            }
            return 0;
        }

        /// <summary>
        /// Get a specific value within this section;
        /// If value doesn't exist, throw a custom exception
        /// </summary>
        public static double GetKr(int index, XmlNode section)
        {
            if (section != null)
            {
                // Fetch value
                string path = String.Format("{0}[@{1}=\"{2}\"]", MTR_XML_EL_MTR_TBL_ENTRY, MTR_XML_AT_INDEX, index);
                XmlNode node = section.SelectSingleNode(path);
                if (node != null)
                {
                    // Validate formatting
                    XmlAttribute attr = node.Attributes[MTR_XML_AT_KR];
                    // Unlike the integer gains, Kr is parsed as a float with invariant culture, so
                    // signs, a decimal point and exponents are accepted.
                    if (attr != null && Double.TryParse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double constVal))
                        return constVal;
                }
                // Corrupt/Missing
                throw new FormatException("TorqueTuningDB.Kr Corrupt or missing value: " + path);
            }
            return 0;
        }
        #endregion
        public bool LookupMotorWithPowerLevel(string coreStr, int pwrLevel, bool isSK, out XmlNode section)
        {
            // Search for motor type by core
            string motorXPath = MTR_XML_EL_MTR + "[@" + MTR_XML_AT_MTR_ATTR + "=\"" + coreStr + "\"]/";
            // Get the powerlevel section: PWR125
            string pwrLvlXPath = pwrLevel < 0
                ? MTR_XML_EL_MTR_TBL_BASE
                : MTR_XML_EL_PWR_LVL + pwrLevel + (isSK ? "_SK" : "") + "/" + MTR_XML_EL_MTR_TBL_BASE;
            // Path to look for
            string path = motorXPath + pwrLvlXPath;
            section = m_xmlDoc.SelectSingleNode(path);
            return section != null;
        }
        #endregion

        #region Private members
        // XML constants
        private const string MTR_XML_EL_MTR = "/TuningDB/Keys/Key";
        private const string MTR_XML_AT_MTR_ATTR = "Motor";
        private const string MTR_XML_EL_PWR_LVL = "PWR";
        private const string MTR_XML_EL_MTR_TBL_BASE = "Tbl";
        private const string MTR_XML_EL_MTR_TBL_ENTRY = "trq";
        private const string MTR_XML_EL_MTR_TBL = MTR_XML_EL_MTR_TBL_BASE + "/" + MTR_XML_EL_MTR_TBL_ENTRY;
        private const string MTR_XML_AT_INDEX = "Index";
        private const string MTR_XML_AT_KII = "Kii";
        private const string MTR_XML_AT_KIP = "Kip";
        private const string MTR_XML_AT_KR = "Kr";

        /// <summary>
        /// This field is written only in the constructor and is shared by all lookups on this
        /// instance; the static readers work only on the nodes passed to them.
        /// </summary>
        private readonly XmlDocument m_xmlDoc;
        #endregion
    }
}
