/*
 * Backs a motor identification dialog that edits a node's motor name, its description text and one
 * bit-field flag. Each value is wrapped in a shadow view model, so edits stay local until OK
 * commits all three, while Cancel only sets the dialog result. The description's value-changed
 * event drives a count of remaining characters, whose limit comes from the description parameter's
 * size on the node. Dispose detaches that handler and disposes the shadows and commands.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Settings;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class MotorIdVM : ObservableObject, IRebindToActiveNode
    {
        #region fields

        private readonly RelayCommand m_okCmd;
        private readonly RelayCommand m_cancelCmd;

        private bool? m_dialogResult;

        #endregion

        #region ctor

        public MotorIdVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        { }

        /// <summary>
        /// Defaults to 124 and is replaced by the description parameter's size when the node has
        /// that parameter.
        /// </summary>
        public int DescriptionLength { get; } = 124;

        public MotorIdVM(INode node, IParamVMFactory paramVMFactory, IFieldVMFactory fieldVMFactory)
        {
            if (node is null)
            {
                throw new ArgumentNullException("node");
            }

            // True only for the _HW_3U hardware platform.
            IsMicroLoop = node.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms._HW_3U;

            // Commits the edits before setting the result, so they are written before the view
            // reacts to a true result.
            m_okCmd = new RelayCommand(() =>
            {
              SaveChanges();
              DialogResult = true;
            });

            // Cancel leaves the shadows uncommitted, so the edits are discarded.
            m_cancelCmd = new RelayCommand(() =>
            {
                DialogResult = false;
            });

            #region Motor Name

            (bool success, IParamShadowVM name) = paramVMFactory.TryCreateShadow(node,
                sFndCLIWrapper.ParameterKeys.P_MN_MOTOR_PART_NAME,
                Parameter.ParamNameFormatEnum.Long, null, null);
            
            MotorName = name;
            #endregion

            #region Motor Description

            if(node.TryGetParamBase(sFndCLIWrapper.ParameterKeys.ILLUSTRATION_TXT, out IParameterBase param))
            {
                DescriptionLength = (int)param.Size;
            }

            (bool successName, IParamShadowVM description) = paramVMFactory.TryCreateShadow(node,
                sFndCLIWrapper.ParameterKeys.ILLUSTRATION_TXT,
                ParamNameFormatEnum.Long, null, null);

            MotorDescription = description;
            // Wraps the "DontAskAboutLoad" field of the application flags parameter.
            DontAskAgain = fieldVMFactory.CreateShadow(node, sFndCLIWrapper.ParameterKeys.P_APP_FLAGS, "DontAskAboutLoad");

            // Keeps AvailableDescriptionChars current as the user types.
            MotorDescription.ValueChanged.AddHandler(MotorDescription_ValueChanged);
            #endregion
        }

        #region IParamShadowVM Properties 
        /// <summary>
        /// Get the motor name.
        /// </summary>
        [AllowNull]
        public IParamShadowVM MotorName { get; }

        /// <summary>
        /// Get the motor description.
        /// </summary>
        [AllowNull]
        public IParamShadowVM MotorDescription { get; }

        /// <summary>
        /// Remaining room for the description; for example, a limit of 124 and a 20-character value
        /// leave 104. It reports 0 once disposed.
        /// </summary>
        public int AvailableDescriptionChars => IsDisposed ? 0 : DescriptionLength - MotorDescription.Value.Length;

        private void MotorDescription_ValueChanged(object sender, EventArgs e)
        {
            // Raises a property change so bindings read the new remaining count.
            OnPropertyChanged(nameof(AvailableDescriptionChars));
        }

        /// <summary>
        /// Get the Don't ask again Field VM.
        /// </summary>
        [AllowNull]
        public IFieldShadowVM DontAskAgain { get; }

        public bool IsMicroLoop { get; }
        #endregion

        #endregion

        #region IMotorIdVM Commands

        public void SaveChanges()
        {
            MotorName.CommitValue();
            MotorDescription.CommitValue();
            DontAskAgain.CommitValue();
        }

        #endregion

        #region Commands 
        /// <summary>
        /// Get the OK button command.
        /// </summary>
        [AllowNull]
        public IRelayCommand OkClick => IsDisposed ? null : m_okCmd;

        /// <summary>
        /// Get the Cancel button command.
        /// </summary>
        [AllowNull]
        public IRelayCommand CancelClick => IsDisposed ? null : m_cancelCmd;

        #endregion

        #region Properties 

        /// <summary>
        /// Get the dialog result.
        /// </summary>
        [AllowNull]
        public bool? DialogResult
        {
            get => m_dialogResult;
            private set => SetProperty(ref m_dialogResult, value);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    // The handler is removed before the description shadow is disposed, so the
                    // shadow no longer holds a reference back to this view model.
                    MotorDescription.ValueChanged.RemoveHandler(MotorDescription_ValueChanged);
                    MotorName.Dispose();
                    MotorDescription.Dispose();
                    DontAskAgain.Dispose();
                    m_okCmd.Dispose();
                    m_cancelCmd.Dispose();
                }
            }
        }
    }
}
