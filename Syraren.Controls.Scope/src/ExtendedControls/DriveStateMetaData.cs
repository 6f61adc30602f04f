/*
 * Tags one chart point with the drive exception state it was sampled in, plus a selection flag, so
 * SciChart can pass the tag back to per-point series logic.
 */
namespace Syraren.Controls.Scope.ExtendedControls
{
    using System.ComponentModel;
    using DataAcquisition;
    using SciChart.Charting.Model.DataSeries;

    /// <summary>
    /// Contains metadata of Drive State.
    /// Implements the IPointMetaData for allowing User custom logic in SciChart through <see cref="FastLineRenderableSeries"/> class.
    /// </summary>
    public class DriveStateMetaData : IPointMetadata, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public DriveStateMetaData(ExceptionStates state)
        {
            DriveState = state;
        }

        /// <summary>
        /// Starts false for every new tag, since the constructor sets only the drive state.
        /// </summary>
        public bool IsSelected { get; set; }

        public ExceptionStates DriveState { get; set; }
    }
}
