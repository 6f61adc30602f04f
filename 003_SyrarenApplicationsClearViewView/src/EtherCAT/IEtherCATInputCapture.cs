/*
 * The fields of the EtherCAT input capture register, named as the register's field definitions
 * name them: for each function a 2-bit source (see InputSrc) and a one-bit inverted flag.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Fields of the input capture register.
    /// </summary>
    public interface IEtherCATInputCapture
    {
        uint NegLimSwitchSrc { get; }
        bool NegLimSwitchSrcIsInverted { get; }
        uint PosLimSwitchSrc { get; }
        bool PosLimSwitchSrcIsInverted { get; }
        uint HomeSensorSrc { get; }
        uint InterlockSrc { get; }
    }
}
