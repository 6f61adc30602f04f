/*
 * Contract for a view model over one drive parameter. It provides a string value with validation,
 * edit permission, label, units and format, plus the parameter's group, access level, volatility,
 * and the drive index and key that identify it. It can list the bit fields it contains as field
 * view models, which are themselves parameter view models.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.ViewModel.Field;

namespace Syraren.Applications.ClearView.ViewModel.Parameter {

	public interface IParameterVM : INotifyPropertyChanged, IDisposable {
		internal IWeakEvent<ValueChangedEventArgs<string>> ValueChanged { get; }
		/// <summary>
		/// AllowNull permits assigning null to Value, while reads stay non-null.
		/// </summary>
		[AllowNull]
		string Value { get; set; }
		internal IWeakEvent<EventArgs> WriteAccessChanged { get; }
		bool CanModify { get; }
		[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
		string Label { get; }
		ParamGroups ParamGroup { get; }
		ParamViewModeEnum ParamViewMode { get; set; }
		cliNodeAccessLevel AccessLevel { get; }
		bool NonVolatile { get; }

		[AllowNull]
		string FormatString { get; set; }

		[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
		string Units { get; }

		IReadOnlyCollection<IFieldVM> GetAllFields();
		ushort DriveParamIndex { get; }
		ParameterKeys ParameterKey { get; }
		string Key { get; }
		string ValueValidate(string value);
		string MaxValue { get; }
	}
}
