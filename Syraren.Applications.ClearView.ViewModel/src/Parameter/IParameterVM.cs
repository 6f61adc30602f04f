/*
 * Contract for a parameter's view model: value text in several forms, label, units, maximum,
 * format, view mode, modify permission and streaming state, with change notification and disposal.
 * ValueChanged and WriteAccessChanged are internal, so only this assembly can see them.
 */
using System.Collections.Generic;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.ViewModel.Field;

namespace Syraren.Applications.ClearView.ViewModel.Parameter;

public interface IParameterVM : System.ComponentModel.INotifyPropertyChanged, System.IDisposable
{
    #region event IWeakEvent<ValueChangedEventArgs<string>?> ValueChanged;
    internal IWeakEvent<ValueChangedEventArgs<string>?> ValueChanged { get; }
    #endregion

    public string Value { get; set; }

    #region public event EventHandler? WriteAccessChanged
    internal IWeakEvent<System.EventArgs> WriteAccessChanged { get; }
    #endregion

    public bool CanModify { get; }

    public string Label { get; }

    public ParamViewMode ParamViewMode { get; set; }

    public string FormatString { get; set; }
        
    public string Units { get; }
        
    public string MaxValue { get; }

    /// <summary>
    /// Returns IFieldVM items; since IFieldVM itself extends this interface, each field is also a
    /// full parameter view model.
    /// </summary>
    public IReadOnlyCollection<IFieldVM> GetAllFields();

    public void Refresh();
        
    public bool IsStreaming { get; }

    public string ParentLabel { get; }

    public string ValueRaw { get; set; }

    public string DriveValue { get; }
}
