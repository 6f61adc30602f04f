using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Provides the Precision Homing dialog with data from the parameters it needs
    /// </summary>
    public class PrecisionHomingVM : ObservableObject, IRebindToActiveNode
    {
        private readonly RelayCommand m_cancelCmd;
        private bool? m_dialogResult;
        // * * * * * * * * * * Bound view parameters * * * * * * * * * * //
        // No OK button command is necessary because it simply closes the dialog,
        // The user will press the homing button thereafter through ClearView.Commands.HomingStart

        /// <summary>Determines if the Precision Homing has an entered target to achieve
        /// during homing and calibrating. (Section 12.4 in the MN-000651)</summary>
        private readonly IParameterVM m_precisionHomeTarget;

        private readonly IFieldVM m_invalidateHoming;

        public PrecisionHomingVM() :
            this( // Default to active node
                ClearView.Instance.NetworkTree.ActiveNode,
                ParamVMFactory.Instance, // singleton
                FieldVMFactory.Instance) // singleton
        {
        }
        public PrecisionHomingVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            if (node is null)
                throw new System.ArgumentNullException(nameof(node));

            // Create commands
            m_cancelCmd = new RelayCommand(() => DialogResult = false);

            // Create bindable properties from embedded parameters
            var tryResult = paramViewModelFactory.TryCreate(node, ParameterKeys.PRECISION_HOME_TARGET, ParamNameFormatEnum.Long);
            m_precisionHomeTarget = tryResult.Item2;

            // create field for invalidating homing data
            m_invalidateHoming = fieldViewModelFactory.Create(node, sFndCLIWrapper.ParameterKeys.CALIBRATE_INVALIDATE, "Homing Invalid");

            ClearCalibrationCommand = new RelayCommand(ClearCalibration);
        }

        public IRelayCommand ClearCalibrationCommand { get; }

        private void ClearCalibration()
        {
            // set calibration target position to -1
            m_precisionHomeTarget.Value = "-1";
            // invalidate homing
            m_invalidateHoming.ValueBool = true;
            // close this interface
            DialogResult = false;
        }

        public IRelayCommand CancelClick => IsDisposed ? null : m_cancelCmd;

        public bool? DialogResult
        {
            get => m_dialogResult;
            private set => SetProperty(ref m_dialogResult, value);
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_precisionHomeTarget.Dispose();
                    m_invalidateHoming.Dispose();
                    ClearCalibrationCommand.Dispose();
                    m_cancelCmd.Dispose();
                }
            }
        }
    }
}
