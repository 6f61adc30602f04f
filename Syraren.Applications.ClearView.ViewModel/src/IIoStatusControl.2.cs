/*
 * Exposes the read-only state, label, set-up flag and message for inputs A and B, plus a software
 * command mode flag. Instances are disposable.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.ViewModel {

	public interface IIoStatusControl : IDisposable {
		string IoALabel { get; }
		bool IoA { get; }
		bool IoAIsSetUp { get; }
		string IoAMessage { get; }
		string IoBLabel { get; }
		bool IoB { get; }
		bool IoBIsSetUp { get; }
		string IoBMessage { get; }
		bool SwCommandMode { get; }
	}
}
