/*
 * Gives access to a bit-field parameter's raw bytes, a non-volatile write switch, and an NVM
 * restore.
 */
namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal interface ICliBitFieldProvider
    {
        bool WriteNonVolatile
        {
            get;
            set;
        }
        /// <summary>
        /// The same name is overloaded: with no argument it reads the raw bytes, with a byte array
        /// it writes them.
        /// </summary>
        byte[] ParameterRaw();
        void ParameterRaw(byte[] data);
        void RestoreNvmValue();
    }
}
