/*
 * Converts between a 32-bit address parameter and the dotted four-part text the user edits. In
 * application units, DisplayValueUpdate renders the stored number with DriveValueToAppString, and
 * ValueSetRequest parses typed text with StringToDriveValue before passing the number on as a
 * string. In drive units, both pass the raw number through. The ipHub flag, fixed at construction,
 * picks the byte order for both helpers. The two helpers are inverses, so a value survives display
 * and write-back unchanged.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
  using System;
  using System.Globalization;
  using System.Text;

  using sFndCLIWrapper;

  using Syraren.Applications.ClearView.Model.Parameters;
  using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
  using Syraren.Applications.ClearView.ViewModel.Units.Display;

  /// <summary>
  /// This class was developed to handle the hub's IP address and the subnet mask.
  /// Note: This class will never be shown in ParamViewMode.Drive
  /// </summary>
  internal class IpAddressVM : NodeParameterVM<uint>
    {
        #region | Data Members |

        /// <summary>
        /// Passed as the littleEndian argument to both conversion helpers.
        /// </summary>
        protected readonly bool m_isIpHub;

        #endregion

        #region | Constructors |

        internal IpAddressVM(INodeParameter<uint> parameter, bool ipHub, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<uint> unitConverter, string formatString = null)
          : base(parameter, parameterName, unitDisplay, unitConverter, formatString, false) {
          m_isIpHub = ipHub;
          // Overrides of DisplayValueUpdate in derived classes also run here, before their own
          // constructors have set their fields.
          DisplayValueUpdate();
        }

        #endregion

        #region | Overidden Members |

        protected override void ValueSetRequest(string value) {
          lock (m_valueLock) {
            if (ParamViewMode.Equals(ParamViewMode.Drive)) {
              base.ValueSetRequest(value);
            }
            // app-unit entries are dotted addresses; convert them to the drive value
            else {
              uint conversionResult = StringToDriveValue(value, m_isIpHub);
              // The drive value is forwarded as decimal text because the base request takes a
              // string.
              base.ValueSetRequest(conversionResult.ToString(CultureInfo.CurrentCulture));
            }
          }
        }

        protected override void DisplayValueUpdate() {
          string tempVal;
          lock (m_valueLock) {
            // get the value
            uint val = m_parameter.Value;
            // if desired display is in drive-units
            if (ParamViewMode.Equals(ParamViewMode.Drive)) {
              // get the appropriate format string for this parameter
              tempVal = string.Format(
                CultureInfo.CurrentCulture,
                ParamFormatStringProvider.GetDriveFormatString(m_parameter.ParamKey),
                val
                );
            }
            else {
              tempVal = DriveValueToAppString(val, m_isIpHub);
            }

            // set it to our local storage
            SetProperty(ref m_value, tempVal);
          }
        m_valueChangedEvent.Invoke(this, new Model.Events.ValueChangedEventArgs<string>(tempVal));
        }

        protected static string DriveValueToAppString(uint address, bool littleEndian) {
          uint seg1, seg2, seg3, seg4;
          if (littleEndian) {
            seg1 = (address & 0x000000FF);
            seg2 = (address & 0x0000FF00) >> 8;
            seg3 = (address & 0x00FF0000) >> 16;
            seg4 = (address & 0xFF000000) >> 24;
          }
          else {
            seg1 = (address & 0xFF000000) >> 24;
            seg2 = (address & 0x00FF0000) >> 16;
            seg3 = (address & 0x0000FF00) >> 8;
            seg4 = (address & 0x000000FF);
          }
          StringBuilder addrStrBld = new StringBuilder();
          addrStrBld.Append(seg1.ToString(CultureInfo.InvariantCulture));
          addrStrBld.Append('.');
          addrStrBld.Append(seg2.ToString(CultureInfo.InvariantCulture));
          addrStrBld.Append('.');
          addrStrBld.Append(seg3.ToString(CultureInfo.InvariantCulture));
          addrStrBld.Append('.');
          addrStrBld.Append(seg4.ToString(CultureInfo.InvariantCulture));
          return addrStrBld.ToString();
        }

        protected static uint StringToDriveValue(string addrStr, bool littleEndian) {
          // A null string throws NullReferenceException here.
          string[] addrAry = addrStr.Split('.');
          // Exactly four parts are required, so 1.2.3 and 1.2.3.4.5 are both rejected.
          if (addrAry.Length != 4) {
            throw new ArgumentException("Invalid value format. Expected: <Part1>.<Part2>.<Part3>.<Part4> Received: " + addrStr);
          }
          // Verify all chars are digits
          foreach (var addrPart in addrAry) {
            // An empty part, as in 1..2.3, passes this check and then fails in byte.Parse with a
            // FormatException.
            for (int i = 0; i < addrPart.Length; i++) {
              if (!Char.IsDigit(addrPart[i])) {
                throw new ArgumentException("Invalid value format. Unexpected character in '" + addrStr + "'. IP Address must be numeric.");
              }
            }
          }
          uint seg1, seg2, seg3, seg4;
          if (littleEndian) {
            // byte.Parse limits each part to 0 through 255, so 256 throws OverflowException. In
            // little-endian order the last typed part becomes the top byte.
            seg1 = byte.Parse(addrAry[3], CultureInfo.InvariantCulture);
            seg2 = byte.Parse(addrAry[2], CultureInfo.InvariantCulture);
            seg3 = byte.Parse(addrAry[1], CultureInfo.InvariantCulture);
            seg4 = byte.Parse(addrAry[0], CultureInfo.InvariantCulture);
          }
          else {
            seg1 = byte.Parse(addrAry[0], CultureInfo.InvariantCulture);
            seg2 = byte.Parse(addrAry[1], CultureInfo.InvariantCulture);
            seg3 = byte.Parse(addrAry[2], CultureInfo.InvariantCulture);
            seg4 = byte.Parse(addrAry[3], CultureInfo.InvariantCulture);
          }
          return seg1 << 24 | seg2 << 16 | seg3 << 8 | seg4;
        }

        #endregion
    }
}
