/*
 * Loads one of two embedded XML torque tuning tables, chosen by isEc, and answers read-only
 * lookups against it. A caller first calls LookupMotorWithPowerLevel to find a table element for a
 * motor key and an optional power level. It then passes that node to GetTrqTblSize, GetKip, GetKii
 * or GetKr, which select "trq" children by their Index attribute. A null section makes the getters
 * return 0, while a missing entry or an unparsable attribute throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Syraren.Applications.ClearView.Model.Properties;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning
{
    /// <summary>
    /// Provides lookup services for the Torque Table
    /// </summary>
    sealed class TorqueTuningDB
    {
        // Motor triple-key XML Tuning file
        private const string MTR_XML_EL_MTR = "/TuningDB/Keys/Key";
        private const string MTR_XML_AT_MTR_ATTR = "Motor";

        // Power-Level-based tables
        private const string MTR_XML_EL_PWR_LVL = "PWR";

        // Individual table
        private const string MTR_XML_EL_MTR_TBL_BASE = "Tbl";
        private const string MTR_XML_EL_MTR_TBL_ENTRY = "trq";
        private const string MTR_XML_EL_MTR_TBL = "Tbl/trq";
        private const string MTR_XML_AT_INDEX = "Index";
        private const string MTR_XML_AT_KII = "Kii";
        private const string MTR_XML_AT_KIP = "Kip";
        private const string MTR_XML_AT_KR = "Kr";

        private readonly XmlDocument m_xmlDoc;

        public TorqueTuningDB(bool isEc)
        {
            m_xmlDoc = new XmlDocument();
            // If the resource is not well-formed XML, LoadXml throws and the constructor fails, so
            // IsReady becomes true only after a successful load.
            m_xmlDoc.LoadXml(isEc ? Resources.Syraren_Mtr_EC_Trq_Table : Resources.Syraren_Mtr_Trq_Table);
            IsReady = true;
        }

        public int GetTrqTblSize(XmlNode section)
        {
            if (section == null)
                return 0;
            // The XPath is relative to section, so only direct "trq" children of that table are
            // counted.
            XmlNodeList tableNodes = section.SelectNodes(MTR_XML_EL_MTR_TBL_ENTRY);
            int tblSize = tableNodes.Count;
            return tblSize;
        }

        public int GetKip(long index, XmlNode section)
        {
            if (section == null)
                return 0;

            // For index 3 this builds trq[@Index="3"]; SelectSingleNode returns the first match,
            // so a duplicated Index resolves to its first entry.
            string path = string.Format("{0}[@{1}=\"{2}\"]", MTR_XML_EL_MTR_TBL_ENTRY, MTR_XML_AT_INDEX, index);
            XmlNode node = section.SelectSingleNode(path);
            if (node != null)
            {
                XmlAttribute attr = node.Attributes[MTR_XML_AT_KIP];
                // The digit check rejects signs and decimal points, so negative or fractional
                // values throw. An empty value passes the check, and Convert.ToInt32 then throws
                // FormatException; too many digits throw OverflowException.
                if (attr != null && attr.Value.All(char.IsNumber))
                {
                    int result = Convert.ToInt32(attr.Value);
                    return result;
                }
            }

            throw new Exception("TorqueTuningDB.Kip Corrupt or missing value: " + path);
        }

        public int GetKii(long index, XmlNode section)
        {
            if (section == null)
                return 0;

            string path = string.Format("{0}[@{1}=\"{2}\"]", MTR_XML_EL_MTR_TBL_ENTRY, MTR_XML_AT_INDEX, index);
            XmlNode node = section.SelectSingleNode(path);
            if (node != null)
            {
                XmlAttribute attr = node.Attributes[MTR_XML_AT_KII];
                if (attr != null && attr.Value.All(char.IsNumber))
                {
                    int result = Convert.ToInt32(attr.Value);
                    return result;
                }
            }

            throw new Exception("TorqueTuningDB.Kii Corrupt or missing value: " + path);
        }

        public double GetKr(int index, XmlNode section)
        {
            if (section == null)
                return 0;

            string path = string.Format("{0}[@{1}=\"{2}\"]", MTR_XML_EL_MTR_TBL_ENTRY, MTR_XML_AT_INDEX, index);
            XmlNode node = section.SelectSingleNode(path);
            if (node != null)
            {
                XmlAttribute attr = node.Attributes[MTR_XML_AT_KR];
                // The invariant culture makes "0.5" parse the same on every machine locale, and
                // NumberStyles.Float also allows a sign and an exponent.
                if (attr != null && double.TryParse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
                    return result;
            }

            throw new Exception("TorqueTuningDB.Kr Corrupt or missing value: " + path);
        }

        public bool IsReady { get; private set; }

        /// <summary>
        ///  For non-EC torque tables. Returns the table section, as an out parameter, to later be read from in GetKip/GetKii/GetKr.
        /// </summary>
        public bool LookupMotorWithPowerLevel(string coreStr, int pwrLevel, bool isSK, out XmlNode section)
        {
            string xpath = "/TuningDB/Keys/Key[@Motor=\"" + coreStr + "\"]/";

            string tblStr;
            // A negative power level selects the motor's base "Tbl". Otherwise, pwrLevel 2 with
            // isSK true gives "PWR2_SK/Tbl", and with isSK false it gives "PWR2/Tbl".
            if (pwrLevel < 0)
            {
                tblStr = MTR_XML_EL_MTR_TBL_BASE;
            }
            else
            {
                tblStr = String.Format("{0}{1}{2}/{3}", MTR_XML_EL_PWR_LVL, pwrLevel, isSK ? "_SK" : string.Empty, MTR_XML_EL_MTR_TBL_BASE);
            }
            
            string path = xpath + tblStr;

            section = m_xmlDoc.SelectSingleNode(path);

            // When no node matches, section is null, so later getter calls with it return 0 rather
            // than throw.
            return section != null;
        }
    }
}
