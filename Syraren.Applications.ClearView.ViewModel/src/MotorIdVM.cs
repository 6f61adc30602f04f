/*
 * Backs a dialog that edits a node's name, its free-text description and a DontAskAboutLoad flag
 * through shadows that hold the edits until OK. The constructor builds the shadows and, when the
 * node has a USER_DESCRIPTION parameter, takes the description limit from it. Each description
 * change re-raises AvailableDescriptionChars, so the view can show the remaining room. OK commits
 * all three shadows in SaveChanges and sets DialogResult true, while Cancel sets it false and
 * commits nothing.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class MotorIdVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Fallback limit of 124 characters, kept when the node has no USER_DESCRIPTION parameter;
        /// otherwise the constructor replaces it with that parameter's Size.
        /// </summary>
        public int DescriptionLength { get; } = 124;

        public MotorIdVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
            return;
        }

        public MotorIdVM(INode node, IParamVMFactory paramVMFactory, IFieldVMFactory fieldVMFactory)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            // Both flags are fixed at construction from the node ID and never updated afterwards.
            IsMicroLoop = node.NodeID == cliNodeIds.NODEID_CP;
            IsIoHub = node.NodeID == cliNodeIds.NODEID_IP_HUB;

            m_okCmd = new RelayCommandWrapper(() =>
            {
                SaveChanges();
                DialogResult = true;
            });
            m_cancelCmd = new RelayCommandWrapper(() => DialogResult = false);
            var createMotorNameShadowResult = paramVMFactory.TryCreateShadow(node, ParameterKeys.MotorName, ParamNameFormat.DisplayLong);
            MotorName = createMotorNameShadowResult.vm;
            
            // The parameter's Size becomes the limit; for example, a Size of 64 makes
            // AvailableDescriptionChars 64 minus the current text length.
            if(node.TryGetParamBase(ParameterKeys.UserDesc, out INodeParameterBase descriptionBase))
                DescriptionLength = (int)descriptionBase.Size;

            var createMotorDescriptionShadowResult = paramVMFactory.TryCreateShadow(node, ParameterKeys.UserDesc, ParamNameFormat.DisplayLong);
            MotorDescription = createMotorDescriptionShadowResult.vm;
            DontAskAgain = fieldVMFactory.CreateShadow(node, ParameterKeys.ConfigTune, "DontAskAboutLoad");

            // Only the description is observed, because only it feeds a derived property.
            MotorDescription.ValueChanged.AddHandler(MotorDescription_ValueChanged);
        }

        #region IParameterInfo

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        #endregion IParameterInfo

        public IParamShadowVM MotorName { get; }

        public IParamShadowVM MotorDescription { get; }

        /// <summary>
        /// With a limit of 124 and a 30-character description this returns 94; after disposal it
        /// returns 0 without touching the disposed shadow.
        /// </summary>
        public int AvailableDescriptionChars
        {
            get
            {
                if (m_disposed)
                    return 0;
                return DescriptionLength - MotorDescription.Value.Length;

            }
        }

        private void MotorDescription_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(AvailableDescriptionChars));
        }

        public IFieldShadowVM DontAskAgain { get; }

        public bool IsMicroLoop { get; }

        public bool IsIoHub { get; }

        /// <summary>
        /// Commits the name, then the description, then the flag; no edit reaches the node before
        /// this runs.
        /// </summary>
        public void SaveChanges()
        {
            MotorName.CommitValue();
            MotorDescription.CommitValue();
            DontAskAgain.CommitValue();
        }

        #region Command Handling
        
        // there's no need to create a wrapper for the buttonsvm command as we are not accessing the services from MotorIdVM
        private readonly IRelayCommand m_okCmd;
        private readonly IRelayCommand m_cancelCmd;
        /// <summary>
        /// Both commands become null once the object is disposed, so bound buttons lose their
        /// command.
        /// </summary>
        public IRelayCommand OkClick => m_disposed ? null : m_okCmd;
        public IRelayCommand CancelClick => m_disposed ? null : m_cancelCmd;

        private bool? m_dialogResult = null;
        public bool? DialogResult { get { return m_dialogResult; } private set { SetProperty(ref m_dialogResult, value); } }
        #endregion Command Handling

        #region IDispose implementation

        private bool m_disposed;

        /// <summary>
        /// Detaches the description handler, then disposes the three shadows created in the
        /// constructor; the m_disposed guard makes a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    MotorDescription.ValueChanged.RemoveHandler(MotorDescription_ValueChanged);

                    /* WPF (XAML) BINDINGS:   DO NOT DISPOSE any DTO objects here */
                    MotorName.Dispose();
                    MotorDescription.Dispose();
                    DontAskAgain.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDispose implementation
    }
}
