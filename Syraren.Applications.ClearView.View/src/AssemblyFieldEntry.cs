/*
 * One bit of an I/O hub assembly entry as the assembly window shows it: the text naming the bit
 * and whether the bit is set.
 */
namespace Syraren.Applications.ClearView.View
{
    public class AssemblyFieldEntry
    {
        #region Constructors

        public AssemblyFieldEntry(string label, bool value)
        {
            Label = label;
            Value = value;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Text of the bit, for example "Bit 3: Enabled".
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// True when the bit is set.
        /// </summary>
        public bool Value { get; }

        #endregion
    }
}
