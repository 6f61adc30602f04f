/*
 * Names how an EtherCAT object may be mapped into process data: not at all, into the received
 * (master to drive) PDO or into the transmitted (drive to master) PDO.
 */
namespace Syraren.Applications.ClearView.Model.Parameters.EtherCAT
{
    /// <summary>
    /// PDO mapping of an EtherCAT object.
    /// </summary>
    [System.Flags]
    public enum PdoOptions
    {
        None = 0,
        RxPdo = 1,
        TxPdo = 2
    }
}
