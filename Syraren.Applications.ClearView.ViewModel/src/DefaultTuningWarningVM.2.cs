/*
 * Shows a warning while the node's ConfigFileSource field reads zero. For a non-null node the
 * constructor creates that field, subscribes UpdateWarningVisible to its changes and evaluates it
 * once; Dispose detaches and disposes the field.
 */
using sFndCLIWrapper;
using System;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class DefaultTuningWarningVM : ObservableObject, IRebindToActiveNode
    {
        #region Private Variables

        private IFieldVM m_tuneConfigSource;
        private bool m_warningVisible;

        #endregion

        #region Constructors

        /// <summary>
        /// This was added to support the BindingProxy used to get unit test data
        /// FOR UNIT TEST USE ONLY
        /// </summary>
        public DefaultTuningWarningVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        {
        }

        /// <summary>
        /// Preferred constructor.
        /// </summary>
        public DefaultTuningWarningVM(INode node, IFieldVMFactory fieldVMFactory)
        {
            // With a null node no field is created and the warning stays hidden.
            if (node != null)
            {
                m_tuneConfigSource = fieldVMFactory.Create(node, ParameterKeys.BoardCfg_Header, "ConfigFileSource");
                m_tuneConfigSource.ValueChanged.AddHandler(UpdateWarningVisible);
            }

            UpdateWarningVisible(this, EventArgs.Empty);
        }

        #endregion

        #region Properties

        public IFieldVM TuneConfigSource
        {
            get => m_tuneConfigSource;
            // Replacing the field here neither moves the ValueChanged subscription nor recomputes
            // WarningVisible.
            set { SetProperty(ref m_tuneConfigSource, value); }
        }

        /// <summary>
        /// Is the warning visible on the view?
        /// </summary>
        public bool WarningVisible
        {
            get => m_warningVisible;
            set { SetProperty(ref m_warningVisible, value); }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Out personality is set to default .zcfg, display a warning
        /// </summary>
        private void UpdateWarningVisible(object sender, EventArgs e)
        {
            // With no field, the null-conditional yields null and null == 0 is false, so
            // WarningVisible is false. A field value of 0 gives true; any other value gives false.
            WarningVisible = TuneConfigSource?.ValueUInt == 0;
        }

        #endregion

        #region IDisposable Methods

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    // The null checks match the constructor, which leaves the field null for a
                    // null node.
                    m_tuneConfigSource?.ValueChanged.RemoveHandler(UpdateWarningVisible);
                    m_tuneConfigSource?.Dispose();
                }
            }
        }

        #endregion
    }
}
