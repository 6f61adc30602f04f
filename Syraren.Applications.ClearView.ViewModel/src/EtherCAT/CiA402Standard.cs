/*
 * Object-dictionary indices of the CiA 402 drive profile that the touch probe views read, as plain
 * unsigned numbers for the EtherCAT parameter lookups (index, sub-index).
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Standard CiA 402 object indices.
    /// </summary>
    public static class CiA402Standard
    {
        public static class Indices
        {
            public const uint TouchProbeFunction = 0x60B8;
            public const uint TouchProbeStatus = 0x60B9;
            public const uint TouchProbe1PositiveVal = 0x60BA;
            public const uint TouchProbe1NegativeVal = 0x60BB;
            public const uint TouchProbe2PositiveVal = 0x60BC;
            public const uint TouchProbe2NegativeVal = 0x60BD;
            public const uint TouchProbe1PosCnt = 0x60D5;
            public const uint TouchProbe1NegCnt = 0x60D6;
            public const uint TouchProbe2PosCnt = 0x60D7;
            public const uint TouchProbe2NegCnt = 0x60D8;
        }
    }
}
