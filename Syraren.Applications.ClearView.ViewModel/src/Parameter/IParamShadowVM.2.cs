/*
 * A parameter view model with change notification that can commit its value; instances are
 * disposable.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace Syraren.Applications.ClearView.ViewModel.Parameter {

	public interface IParamShadowVM : IParameterVM, INotifyPropertyChanged, IDisposable {
		void CommitValue();
	}
}
