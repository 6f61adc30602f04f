/*
 * Tags one chart point with whether an input trigger step is set there, plus a selection flag that
 * SciChart per-point logic can read or change.
 */
namespace Syraren.Controls.Scope.ExtendedControls
{
    using System.ComponentModel;
    using SciChart.Charting.Model.DataSeries;

    /// <summary>
    /// Contains metadata of Input Step.
    /// Implements the IPointMetaData for allowing User custom logic in SciChart through <see cref="FastLineRenderableSeries"/> class.
    /// </summary>
    public class InputStepMetaData : IPointMetadata, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only the trigger comes from the caller; every new tag starts unselected.
        /// </summary>
        public InputStepMetaData(bool trigger)
        {
            Trigger = trigger;
        }

        public bool IsSelected { get; set; }

        public bool Trigger { get; set; }
    }
}
