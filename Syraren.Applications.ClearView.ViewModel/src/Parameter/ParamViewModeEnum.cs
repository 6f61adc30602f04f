namespace Syraren.Applications.ClearView.ViewModel.Parameter {
    /// <summary>
    /// View Mode affects the parameter's
    ///     DriveValue,
    ///     DriveParamIndex, and
    ///     IsVolatile.
    /// </summary>
    public enum ParamViewModeEnum {
        /// <summary>
        /// Operate on the Application.Current parameters.  Treat the node as a unit which
        /// may or may not match units with the Drive's Permanent or Volatile parameters.
        /// </summary>
        Application,

        /// <summary>Operate on the Drive's Active parameters.</summary>
        Drive,
    }
}
