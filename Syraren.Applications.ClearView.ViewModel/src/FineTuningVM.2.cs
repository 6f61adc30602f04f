/*
 * Exposes three things for the active node: the fine-tuning counter parameter, the
 * hardware-behavior field that enables fine tuning, and the fine-tune bounds taken from the node's
 * tuning adjuster. Dispose releases the parameter and field view models.
 */
using System;
using System.Windows;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.RecentFiles;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class FineTuningVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        public FineTuningVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance) { }

        public FineTuningVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            if (null == node) { throw new ArgumentNullException(nameof(node)); }

            (_, DriveFineTune) = paramViewModelFactory.TryCreate(
                node,sFndCLIWrapper.ParameterKeys.fineTuningCounter,
                ParamNameFormatEnum.Long);

            // This field is created live, not as a shadow, so nothing here commits it.
            FineTuneField = fieldViewModelFactory.Create(node, sFndCLIWrapper.ParameterKeys.hardwareBehavior, nameof(IHardwareBehavior.EnableFineTuning));

            // Both bounds are null when the node has no TuningAdjuster.
            FineTuneMax = node.TuningAdjuster?.FineTuneMax;
            FineTuneMin = node.TuningAdjuster?.FineTuneMin;
        }

        public IParameterVM DriveFineTune { get; }
        public IFieldVM FineTuneField { get; }
        public Int32? FineTuneMax { get; }
        public Int32? FineTuneMin { get; }

        #region IDisposable Support

        protected override void Dispose(Boolean disposing)
        {
            if (IsDisposed) return;

            base.Dispose(disposing);

            if (disposing)
            {
                // The ?. lets disposal go on when DriveFineTune is null.
                DriveFineTune?.Dispose();
                FineTuneField.Dispose();
            }
        }

        #endregion IDisposable Support
    }
}
