/*
 * Stands in for a parameter or field that has no model behind it, so views still have something to
 * bind to. Every value reads as N/A, 0, false or empty, and CanModify is false. Setters store
 * nothing: most only raise PropertyChanged, so a bound control redraws the placeholder and drops
 * what was typed. Its two events are never raised here and are disposed with the instance.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.Units;

using CommunityToolkit.Mvvm.ComponentModel;

using Syraren.Utilities.WeakEvents; // Base implementations
#nullable enable
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
	/// <summary>
	/// Used in place of other parameters that receive a null value for model/instance
	/// </summary>
	internal class ParamEmptyVM : ObservableObject, IFieldShadowVM, IParamShadowVM
	{
		private const string EMPTY_VALUE = "N/A";
		private readonly uint m_valueUInt;
		private readonly string m_value;
		private readonly ParamViewMode m_paramViewMode;

		private bool m_disposed;
		readonly WeakEvent<ValueChangedEventArgs<string>>	m_valueChanged		= new ();
		readonly WeakEvent<EventArgs>						m_writeAccessChanged= new ();

		/// <summary>
		/// paramName becomes the label, so the placeholder still shows which parameter it stands
		/// for. State and LocationInfo show N/A.
		/// </summary>
		public ParamEmptyVM(string paramName)
		{
			m_value = EMPTY_VALUE;
			Label = paramName;
			m_paramViewMode = ParamViewMode.Application;

			// for uint:
			m_valueUInt = 0;

			// for enum:
			FormatString = null;

			State = EMPTY_VALUE;
			LocationInfo = EMPTY_VALUE;
		}

		#region Interface Implementations

		/// <inheritdoc/>
		IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged => m_valueChanged;

		/// <inheritdoc/>
		IWeakEvent<EventArgs> IParameterVM.WriteAccessChanged => m_writeAccessChanged;

		/// <inheritdoc/>
		public string Value
		{
			get => m_value;

			// PropertyChanged is raised without storing anything, so a bound text box snaps back
			// to N/A after an edit.
			set
			{
				// Blank-value display
				OnPropertyChanged(nameof(Value));
			}
		}

		public string Label { get; }
		public string State { get; }
		public string LocationInfo { get; }

		/// <inheritdoc/>
		public ParamViewMode ParamViewMode
		{
			get => m_paramViewMode;

			// The view mode stays Application whatever is assigned.
			set
			{
				// Blank-value display
				OnPropertyChanged(nameof(ParamViewMode));
			}
		}

		/// <inheritdoc/>
		public bool CanModify => false;

		/// <inheritdoc/>
		public string? FormatString { get; set; }

		/// <inheritdoc/>
		public uint ValueUInt
		{
			get => m_valueUInt;

			// ValueUInt stays 0 whatever is assigned.
			set
			{
				// Blank-value display
				OnPropertyChanged(nameof(ValueUInt));
			}
		}

		/// <inheritdoc/>
		public bool ValueBool
		{
			// Lie and say it's off.
			get => false;

			set
			{
				// Blank-value display
				OnPropertyChanged(nameof(ValueBool));
			}
		}
		
		/// <inheritdoc/>
		public string Units => string.Empty;
		#endregion //Interface Implementations

		/// <inheritdoc/>
		public IReadOnlyCollection<IFieldVM> GetAllFields()
		{
			// Returns a new empty list on each call, as NodeParameterVM does.
			return new List<IFieldVM>();
		}

		/// <summary>
		/// Bitfield Least significant bit; unused in this object
		/// </summary>
		public int LeastSignificantBit => -1;

		/// <summary>
		/// Bitfield Visible; always false in this object
		/// </summary>
		public bool Visible => false;

		/// <summary>
		/// Bitfield CommitValue; unused in this object
		/// </summary>
		public void CommitValue()
		{
		}

		/// <inheritdoc/>
		public string ValueValidate(string value)
		{
			// Input is echoed back unchanged and never stored, so Value still reads N/A.
			return value;
		}

		/// <inheritdoc/>
		public string? MaxValue => string.Empty;

		/// <inheritdoc/>
		public void Refresh()
		{
		}

		/// <summary>
		/// Whether the parameter is actively streaming (for UI purposes). Will always return false.
		/// </summary>
		public bool IsStreaming => false;

		/// <inheritdoc/>
		public string ValueRaw
		{
			// Unlike Value, writes here are ignored without any notification.
			get => EMPTY_VALUE;
			set { }
		}

		/// <inheritdoc/>
		public string DriveValue => EMPTY_VALUE;

		/// <inheritdoc/>
		public string ParentLabel => EMPTY_VALUE;

		/// <summary>
		/// Disposes of any waste-bin (no reference) items instance still contains
		/// </summary>
		/// <param name="disposing"><see langword="true"/> if dispose should purge both modifiable and unmodifiable references (dispose self); false if dispose should NOT purge unmodifiable references (garbage collection finalizer/destructor)</param>
		protected virtual void Dispose(bool disposing)
		{
			// Repeat calls do nothing; only the two events need disposing.
			if (!m_disposed)
			{
				if (disposing)
				{
					m_valueChanged.Dispose();
					m_writeAccessChanged.Dispose();
				}
				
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
