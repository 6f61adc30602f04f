/*
 * Wraps one typed drive parameter for display and editing: it turns the parameter's value into
 * text in drive or application units, and turns typed text back into a parameter value. Model
 * events (value, write access, maximum), unit-display events and converter events all lead into
 * DisplayValueUpdate, UnitsUpdate or property-change notifications, which keep the cached m_value,
 * m_unitString and m_label strings current. Edits go from the Value setter to GetAsT, which parses
 * and converts to parameter units, and then to the model's ValueSetRequest. Input that cannot be
 * parsed just redraws the current value. Subclasses override the virtual update and set methods,
 * and Dispose unhooks every handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

using CommunityToolkit.Mvvm.ComponentModel;

using Syraren.Utilities.WeakEvents;
#nullable enable
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
	/// <summary>
	/// Non parameter-specific view model for a parameter
	/// </summary>
	/// <typeparam name="T">type of value held in this parameter</typeparam>
	internal class NodeParameterVM<T> : ObservableObject, IParameterVM where T : IConvertible, IComparable
	{
		#region Fields

		/// <summary>
		/// Represenation of the underlying parameter model
		/// </summary>
		protected readonly INodeParameter<T> m_parameter;

		/// <summary>
		/// Unit converter for this parameter, if needed
		/// (This can be a placeholder converter if none needed)
		/// </summary>
		protected IUnitConverter<T> m_unitConverter;

		/// <summary>
		/// Name/Label of the parameter
		/// </summary>
		private readonly string m_name;

		/// <summary>
		/// Enum representing whether this is a Drive-side parameter or an Application-side parameter for the purpose of differing Unit definitions
		/// </summary>
		private ParamViewMode m_paramViewMode;

		#region thread-safe returned values
		/// <summary>
		/// Backing value that should reflect the value's actual value
		/// </summary>
		protected string m_value;

		/// <summary>
		/// Backing value that should reflect the value's label
		/// </summary>
		protected string m_label;

		/// <summary>
		/// Backing value that should be the units of the parameter
		/// </summary>
		protected string m_unitString;
		#endregion //thread-safe returned values

		/// <summary>
		/// Parameter's format string when the user is in Application View Mode
		/// </summary>
		protected string m_formatString;
		/// <summary>
		/// Turns an application-unit value into display text. It is set only by the FormatString
		/// setter: either to a key-specific formatter that can print OFF, or to a plain
		/// String.Format using the format string.
		/// </summary>
		protected OffDisplayParams.OffValueFormatter<T> m_appValueFormatter;

		// Used for locking the label string for thread safeness
		protected readonly object m_labelLock = new object();

		// Used for locking the value string for thread safeness
		protected readonly object m_valueLock = new object();
		
		/// <summary>
		/// If true, this is used by IoHub and thus some things may need to be overridden
		/// </summary>
		protected readonly bool m_isIoHub;

		/// <summary>
		/// If true, this instance is disposed/disposing and should ignore events and setters
		/// </summary>
		private bool m_disposed;

		/// <summary>
		/// Interna, setable event for <see cref="IWeakEvent{T}"/>
		/// </summary>
		protected readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChangedEvent = new();
		#endregion //Fields

		/// <summary>
		/// The view mode starts as Application, and all three cached strings start empty until the
		/// updates at the end of the constructor fill them.
		/// </summary>
		internal NodeParameterVM(INodeParameter<T> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<T> unitConverter, string? formatString = null, bool isIoHub = false)
		{
			m_parameter = parameter;
			m_name = parameterName;
			UnitDisplay = unitDisplay;
			m_unitConverter = unitConverter;
			m_paramViewMode = ParamViewMode.Application;
			m_value = string.Empty;
			m_label = string.Empty;
			m_unitString = string.Empty;
			m_isIoHub = isIoHub;
			// This must come after the converter and m_value are assigned, because the setter
			// builds m_appValueFormatter and then runs DisplayValueUpdate, which reads both.
			FormatString = formatString;

			// Setup Events
			m_parameter.ValueChanged.AddHandler(Param_ValueChanged);
			m_parameter.WriteAccessChanged.AddHandler(Param_WriteAccessChanged);
			m_parameter.MaxValueChanged.AddHandler(Param_MaxValueChanged);
			UnitDisplay.UnitsChanged.AddHandler(UnitDisplay_UnitsChanged);
			m_unitConverter.UnitConversionChanged.AddHandler(Converter_UnitConversionChanged);

			DisplayValueUpdate();
			UnitsUpdate();
			// UnitsUpdate calls LabelUpdate only when the units text changes. With empty units
			// that never happens, so this explicit call is what first sets the label to the name.
			LabelUpdate();
		}


		#region Interface Implementations

		// Yes, it's an extra lines of code to not just create a public IWeakEvent<ValueChangedEventArgs<string>> event, but nobody should be able to set events in IParameterVM, so this follows the pattern of charging the creator to know to look for the class, then look for the vital event.
		/// <inheritdoc/>
		IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged => m_valueChangedEvent;

		// Event handler for refreshing the displayed value when the parameter value changed
		private void Param_ValueChanged(object? sender, EventArgs e)
		{
			DisplayValueUpdate();
		}

		/// <inheritdoc/>
		public virtual string Value
		{
			get
			{
				// Locking for thread safeness
				lock(m_valueLock)
				{
					return m_value;
				}
			}
			// The setter does not store the text. It asks the model to change, and m_value is
			// refreshed only when the model raises ValueChanged. Disposed instances and null input
			// are ignored.
			set
			{
				// Process request if not disposed and value isn't null
				if(!m_disposed && value is not null)
				{
					// Locking for thread safeness
					lock(m_valueLock)
					{
						ValueSetRequest(value);
					}
				}
			}
		}

		/// <inheritdoc/>
		IWeakEvent<EventArgs> IParameterVM.WriteAccessChanged
		{
			get
			{
				if(m_disposed)
				{
					throw new ObjectDisposedException(nameof(NodeParameterVM<T>));
				}
				return m_parameter.WriteAccessChanged;
			}
		}

		// Event handler for notifying that CanModify may have changed
		private void Param_WriteAccessChanged(object? sender, EventArgs e)
		{
			// CanModify is read from the model each time, so only a notification is needed here.
			OnPropertyChanged(nameof(CanModify));
		}

		/// <inheritdoc/>
		public virtual bool CanModify => !m_disposed && m_parameter.WriteAccess;

		#endregion //Interface Implementations


		#region Not-Recommended Overridables
		// These may be useful to override in specific situations, but are not recommended for most situations.
		// Reason: One of the three (Display Value, Label, Units) could be modified easily in an inherited instance if the other two remain the same

		// Gets the IUnitConverter for this parameter
		internal IUnitConverter<T> UnitConverter
		{
			get => m_unitConverter;
			// The handler is detached from the old converter before the swap, so the old converter
			// no longer refreshes this instance. The value is then redrawn with the new
			// conversion.
			set
			{
				// Remove old trigger and add new.
				m_unitConverter.UnitConversionChanged.RemoveHandler(Converter_UnitConversionChanged);
				m_unitConverter = value;
				m_unitConverter.UnitConversionChanged.AddHandler(Converter_UnitConversionChanged);
				DisplayValueUpdate();
			}
		}

		// Event handler for updating the value if the converter data changed
		private void Converter_UnitConversionChanged(object? sender, EventArgs e)
		{
			DisplayValueUpdate();
		}

		// Gets the IUnitDisplay for this parameter
		internal IUnitDisplay UnitDisplay { get; }

		// Event handler for changing the label's unit if the unit display info changed
		private void UnitDisplay_UnitsChanged(object? sender, string d)
		{
			UnitsUpdate();
		}
		#endregion //Not-Recommended Overridables


		#region Virtual Implementations

		/// <inheritdoc/>
		public virtual ParamViewMode ParamViewMode
		{
			get => m_paramViewMode;
			set
			{
				// SetProperty returns false when the mode is unchanged, so the value, units and
				// label are recomputed only on an actual switch between Drive and Application.
				if(SetProperty(ref m_paramViewMode, value))
				{
					DisplayValueUpdate();
					UnitsUpdate();
					LabelUpdate();
				}
			}
		}

		/// <inheritdoc/>
		public virtual string Units
		{
			get => m_unitString;
			protected set
			{
				// The label includes the units, so it is rebuilt whenever the units text actually
				// changes.
				if(SetProperty(ref m_unitString, value))
				{
					LabelUpdate();
				}
			}
		}

		/// <inheritdoc/>
		protected virtual void UnitsUpdate()
		{
			// Drive mode shows the drive's own units; application mode shows the units chosen for
			// display.
			Units = ParamViewMode == ParamViewMode.Drive ? UnitDisplay.DriveUnits : UnitDisplay.Units;
		}

		/// <inheritdoc cref="IParameterVM.Label"/>
		public virtual string Label
		{
			get 
			{
				// Locking for thread safeness
				lock(m_labelLock)
				{
					return m_label;
				}
			}
		}

		public virtual string? FormatString
		{
			get => m_formatString;
			[MemberNotNull(nameof(m_appValueFormatter))]
			set
			{
				m_formatString = value;
				// Keys listed in OffDisplayParams get a formatter that prints OFF for their
				// disabled value; for example, PWM_FREQ_HZ_1 holding 0 shows OFF. Every other key
				// gets the plain formatter.
				OffDisplayParams.OffValueFormatter<T>? offFormatter = OffDisplayParams.OffFormat<T>(m_parameter.ParamKey, m_formatString);
				if (offFormatter is not null)
					m_appValueFormatter = offFormatter;
				else
					m_appValueFormatter = (e => {
						// The lambda reads m_formatString when it runs, not when it is built, and
						// a null format string prints the value with "{0}".
						return String.Format(CultureInfo.CurrentCulture, m_formatString ?? "{0}", e);
					});

				DisplayValueUpdate();
			}
		}

		/// <inheritdoc cref="IParameterVM.Label"/>
		protected virtual void LabelUpdate()
		{
			// FormatLabel combines the name and units, for example "Velocity" and "RPM" give
			// "Velocity (RPM)". SetProperty raises PropertyChanged only if the text differs.
			_ = SetProperty(ref m_label, FormatLabel(m_name, Units));
		}
		#endregion //Virtual Implementations


		/// <summary>
		/// Parse the value of <paramref name="value"/> as a <typeparamref name="T"/>
		/// <para>Includes converting from Application Units to Parameter Units</para>
		/// <para>May be overridden for further specified input validation</para>
		/// <para>Not recommended to call <see cref="ValueSetRequest(string)"/> if the output is null</para>
		/// </summary>
		/// <remarks>
		/// Since this assigns a value to the unitValue, it is marked as NotNullWhenTrue
		/// If you need to implement a non-trivially re-useable algorithm/mechanism that doesn't fit within this structure, create a new class for it instead of polluting this one.
		/// </remarks>
		/// <param name="value"></param>
		/// <param name="unitValue"></param>
		/// <returns><see langword="true"/> if conversion was completed or <paramref name="unitValue"/> is not <see langword="null"/></returns>
		protected virtual bool GetAsT(string value, [NotNullWhen(true)] out T? unitValue)
		{
			// unitValue stays default on every false return, which matches the NotNullWhen(true)
			// contract.
			unitValue = default;

			// OFF, typed in any case, is replaced by the key's disabled value ("0" or "-1" in the
			// current culture) and then parsed like normal input. Keys without an OFF rule reject
			// it.
			if(value.Equals("OFF", StringComparison.OrdinalIgnoreCase))
			{
				var defaultValue = OffDisplayParams.GetDefaultOffValue(m_parameter.ParamKey);
				if (defaultValue is null)
					return false;
				value = defaultValue;
			}

			// Get type converter for the wanted type.
			var converter = TypeDescriptor.GetConverter(typeof(T));

			// Parsed in the current culture, the one the value is shown in; text the converter
			// rejects returns false. The parsed number is still in the units the user sees.
			T tVal;
			try
			{
				tVal = (T)converter.ConvertFromString(value);
			}
			catch(Exception)
			{
				return false;
			}
			
			// Convert from application units to parameter units, if Application.
			if(ParamViewMode == ParamViewMode.Application)
			{
				// Only application mode converts, because drive-mode input is already in parameter
				// units. For OFF keys, the substituted disabled value also passes through
				// ToParamUnits.
				tVal = m_unitConverter.ToParamUnits(tVal);
			}

			unitValue = tVal;
			return true;
		}

		/// <summary>
		/// Sets this parameter's value to <paramref name="value"/>
		/// <para>Conversion from String to T, T to Parameter, and assigning parameter value assumed to be dealt with before assignment of m_value</para>
		/// <para>This function can be overridden for validation</para>
		/// <para>This function can be overridden for prequel/sequel actions (as long as :base() is also called</para>
		/// </summary>
		/// <param name="value">Object to represent value of this parameter</param>
		/// 
		/// <remarks>
		/// This is what might happen if m_value = value; instead:
		/// A node could be entered
		/// If a value is range validatable, the textbox text could change based on what is typed before it is fully entered.
		/// i.e. entering "12.2345", where the valid range for the value if between 2 and 5 decimals would result in this possibility:
		///  * "12." -> "12.99" -> "12.99". Valid for 2 decimals
		///  * "12.2" -> "12.299" -> "12.299". Valid for 3 decimals
		///  * "12.23" -> "12.2399" -> "12.239". Valid for 3 decimals
		///  * "12.234" -> "12.2349" -> "12.234". Valid for 3 decimals
		///  * "12.2345" -> "12.23457" -> "12.2345". Valid for 4 decimals
		/// This also allows the user to try to input bogus data and simply have it revert to data the node will accept. (Provided one doesn't rely on DisplayValueUpdate())
		/// </remarks>
		protected virtual void ValueSetRequest(string value)
		{
			// Get Application view mode value if not Drive
			if(!m_disposed && GetAsT(value, out T? unitValue))
			{
				// Only a request is sent. m_value changes later, through Param_ValueChanged, if
				// the node takes the new value.
				m_parameter.ValueSetRequest(unitValue);
			}
			else
			{
				// Unparsable input, or any input after disposal, re-renders the current model
				// value, so the text box reverts instead of keeping the rejected text.
				DisplayValueUpdate();
			}
		}
		
		/// <summary>
		/// Called by ui-value validator to validate input <paramref name="value"/> prior to SetProperty
		/// <para>Must return valid m_value string or base m_value string</para>
		/// </summary>
		/// <param name="value">Input of this UI-valueset request</param>
		public virtual string ValueValidate(string value)
		{
			// Parses the text and lets the model validate the parameter-unit value. In application
			// mode the result is converted back to application units, then formatted. Unparsable
			// text returns the current Value.
			if(GetAsT(value, out T? unitValue))
			{
				T result = m_parameter.ValueValidate(unitValue);
				// Convert from parameter units to application units if Application
				if (ParamViewMode == ParamViewMode.Application)
				{
					result = m_unitConverter.ToAppUnits(result);
				}
				return ParamViewMode == ParamViewMode.Drive
					? string.Format(CultureInfo.CurrentCulture, ParamFormatStringProvider.GetDriveFormatString(m_parameter.ParamKey), result)
					: m_appValueFormatter(result);
			}
			else
			{
				return Value;
			}
		}
		
		#region Growables

		protected virtual void DisplayValueUpdate()
		{
			string value = m_value;

			// Locking for thread safeness
			lock(m_valueLock)
			{
				// The model value is read, formatted and stored inside m_valueLock, so two
				// refreshes on different threads cannot interleave between reading the model and
				// storing m_value.
				T? rawValue = m_parameter.Value;

				// Drive view mode will use raw values while application mode will apply the unit conversions (if applicable)
				if (rawValue == null)
				{
					// A null model value shows as empty text in both view modes.
					value = string.Empty;
				}
				else if (ParamViewMode == ParamViewMode.Drive)
				{
					// Uses the per-key drive format, which is DEFAULT_DRIVE_FORMAT
					// "{0:#,##0.####}" unless the key has its own hex format.
					value = string.Format(CultureInfo.CurrentCulture, ParamFormatStringProvider.GetDriveFormatString(m_parameter.ParamKey), rawValue);
				}
				else
				{
					// The value is converted to application units and formatted with
					// m_appValueFormatter, so OFF can only appear in application mode.
					T appValue = m_unitConverter.ToAppUnits(rawValue);
					value = m_appValueFormatter(appValue);
				}

				// this is in the lock to prevent an event for if the value changed partially before another thread fires off a later event
				_ = SetProperty(ref m_value, value);
			}

			// Raised after the lock is released, and on every refresh, even when SetProperty found
			// the text unchanged.
			m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(value, null));
		}

		private string FormatLabel(string label, string units)
		{
			// Used to prevent garbled text due to label changes
			lock(m_labelLock)
			{
				// Whitespace-only names or units count as missing. A missing name gives just the
				// units, missing units give just the name, and when both are missing the result is
				// an empty string.
				if(string.IsNullOrWhiteSpace(label))
				{
					if(string.IsNullOrWhiteSpace(units))
					{
						return string.Empty;
					}
					else
					{
						return units;
					}
				}
				else if(string.IsNullOrWhiteSpace(units))
				{
					return label;
				}
				else
				{
					return label + " (" + units + ")";
				}
			}
		}
		#endregion // Growables

		/// <inheritdoc/>
		public IReadOnlyCollection<IFieldVM> GetAllFields()
		{
			// Plain parameters have no sub-fields, so a new empty list is returned on each call.
			return new List<IFieldVM>();
		}

		/// <inheritdoc/>
		public string? MaxValue
		{
			get 
			{
				// Formatted the same way as DisplayValueUpdate, but recomputed on every read.
				// Param_MaxValueChanged only raises PropertyChanged, so bindings read it again.
				T? rawValue = m_parameter.MaxValue;
				
				// Drive view mode will use raw values while application mode will apply the unit conversions (if applicable)
				string value;
				if (rawValue == null)
				{
					value = string.Empty;
				}
				else if (ParamViewMode == ParamViewMode.Drive)
				{
					value = string.Format(CultureInfo.CurrentCulture, ParamFormatStringProvider.GetDriveFormatString(m_parameter.ParamKey), rawValue);
				}
				else
				{
					T appValue = m_unitConverter.ToAppUnits(rawValue);
					value = m_appValueFormatter(appValue);
				}
				
				return value;
			}
		}

		// Event handler for notifying that MaxValue changed
		private void Param_MaxValueChanged(object? sender, ValueChangedEventArgs<T> args)
		{
			OnPropertyChanged(nameof(MaxValue));
		}

		/// <summary>
		/// Instruct the associated node to refresh its information for this parameter.
		/// Should only be used in very specific cases once it is confirmed that the data is locally out of sync and will remain out of sync (unrecoverable)
		/// </summary>
		public void Refresh()
		{
			m_parameter.Refresh();
		}

		/// <inheritdoc/>
		public bool IsStreaming => false;

		/// <inheritdoc/>
		public string ParentLabel => "N/A";

		/// <inheritdoc/>
		public string ValueRaw
		{
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		/// <inheritdoc/>
		public string DriveValue => throw new NotSupportedException();

		/// <summary>
		/// Disposes of any waste-bin (no reference) items instance still contains
		/// </summary>
		/// <param name="disposing"><see langword="true"/> if dispose should purge both modifiable and unmodifiable references (dispose self); false if dispose should NOT purge unmodifiable references (garbage collection finalizer/destructor)</param>
		protected virtual void Dispose(bool disposing)
		{
			// m_disposed makes repeat calls do nothing. With disposing true, every handler
			// attached in the constructor is removed (from whichever converter is current) and the
			// outgoing event is disposed. With false, only the flag is set.
			if (!m_disposed)
			{
				if (disposing)
				{
					m_parameter.ValueChanged.RemoveHandler(Param_ValueChanged);
					m_parameter.WriteAccessChanged.RemoveHandler(Param_WriteAccessChanged);
					m_parameter.MaxValueChanged.RemoveHandler(Param_MaxValueChanged);
					UnitDisplay.UnitsChanged.RemoveHandler(UnitDisplay_UnitsChanged);
					m_unitConverter.UnitConversionChanged.RemoveHandler(Converter_UnitConversionChanged);

					m_valueChangedEvent.Dispose();
				}
				
				// Once set, the Value setter ignores input, CanModify returns false and
				// WriteAccessChanged throws.
				m_disposed = true;
			}
		}

		/// <summary>Frees resources held by this instance and unregisters its references from memory</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
