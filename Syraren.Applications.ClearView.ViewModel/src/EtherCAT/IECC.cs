/*
 * EtherCAT object addresses used by the touch probe view: PA names the object indices (the CiA 402
 * touch probe objects) and SubIndex the sub-index those objects are read at.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// EtherCAT object addresses (index and sub-index).
    /// </summary>
    public static class IECC
    {
        /// <summary>
        /// Object indices.
        /// </summary>
        public enum PA : uint
        {
            TouchProbeFunction = CiA402Standard.Indices.TouchProbeFunction,
            TouchProbeStatus = CiA402Standard.Indices.TouchProbeStatus,
            TouchProbe1PositiveVal = CiA402Standard.Indices.TouchProbe1PositiveVal,
            TouchProbe1NegativeVal = CiA402Standard.Indices.TouchProbe1NegativeVal,
            TouchProbe2PositiveVal = CiA402Standard.Indices.TouchProbe2PositiveVal,
            TouchProbe2NegativeVal = CiA402Standard.Indices.TouchProbe2NegativeVal,
            TouchProbe1PosCnt = CiA402Standard.Indices.TouchProbe1PosCnt,
            TouchProbe1NegCnt = CiA402Standard.Indices.TouchProbe1NegCnt,
            TouchProbe2PosCnt = CiA402Standard.Indices.TouchProbe2PosCnt,
            TouchProbe2NegCnt = CiA402Standard.Indices.TouchProbe2NegCnt,
        }

        /// <summary>
        /// The sub-index of a single-value object.
        /// </summary>
        public static class SubIndex
        {
            public const uint Value = 0;
        }
    }
}
