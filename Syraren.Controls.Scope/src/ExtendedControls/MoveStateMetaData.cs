/*
 * Tags one chart point with the move state it was sampled in, plus a selection flag, giving
 * SciChart per-point logic a value to test.
 */
namespace Syraren.Controls.Scope.ExtendedControls
{
    using System.ComponentModel;
    using DataAcquisition;
    using SciChart.Charting.Model.DataSeries;

    /// <summary>
    /// Contains metadata of Move State Data.
    /// Implements the IPointMetaData for allowing User custom logic in SciChart through <see cref="FastLineRenderableSeries"/> class.
    /// </summary>
    public class MoveStateMetaData : IPointMetadata, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public MoveStateMetaData(MoveStates state)
        {
            MoveState = state;
        }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Stays writable after construction, so an existing tag can be given a new state without
        /// replacing it.
        /// </summary>
        public MoveStates MoveState { get; set; }
    }
}
