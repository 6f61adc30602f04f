/*
 * Extends the native cliIValue with a non-volatile write switch, a default reload and an NVM
 * restore.
 */
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{

    internal interface ICliNodeParam<T> : cliIValue<T>
        where T : System.IConvertible
    {
        bool WriteNonVolatile { get; set; }
        void ReloadDefault();

        void RestoreNvmValue();
    }
}
