/*
 * Carries one flash progress report: a stage text, an optional percentage and whether that stage
 * failed.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Nodes.Flash {
	public class ProgressEventArgs : EventArgs {

		public ProgressEventArgs(string stage, int? percent = default, bool failed = default) {
			Stage = stage;
			Percent = percent;
			Failed = failed;
		}

		public int? Percent { get; }
		public string Stage { get; }
		public bool Failed { get; }
	}
}
