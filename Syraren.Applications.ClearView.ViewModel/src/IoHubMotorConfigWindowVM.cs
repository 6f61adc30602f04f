/*
 * Backs the I/O hub configuration window. It rejects non-hub nodes, reads whether all four motors
 * are available, and builds one IoHubMotorConfigControlVM per motor, all sharing a single
 * IoHubUsageManager. SelectedMotor chooses which control is shown and refuses motors outside the
 * available range. Dispose releases the four controls before the usage manager they subscribe to.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node.Io;
using System;
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// The data model for the IO Hub Configurator Window.
    /// </summary>
    public class IoHubMotorConfigWindowVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// This constructor handles creation of the data model for the IO Hub Configurator Window.
        /// It connects all of the backing fields of parameters/fields to their code-behind counterparts so the user
        /// sees correct information.
        /// This constructor is used by XAML since it can't determine arguments.
        /// </summary>
        public IoHubMotorConfigWindowVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode)
        {
        }

        /// <summary>
        /// This constructor handles creation of the data model for the IO Hub Configurator Window.
        /// It connects all of the backing fields of parameters/fields to their code-behind counterparts so the user
        /// sees correct information.
        /// </summary>
        /// <param name="node">The node selected to have its data shown on this window.</param>
        internal IoHubMotorConfigWindowVM(INode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // This window throws NotSupportedException for a non-hub node, while the per-motor
            // control throws ArgumentException for the same case.
            if (!(node is IIpHubNode ipHubNode))
            {
                throw new NotSupportedException("Window is only supported for I/O Hubs.");
            }

            // The return value is ignored because a missing parameter leaves param null, which the
            // next line checks. AllMotors is false unless the MotorsAvail field exists and reads
            // exactly 3.
            ipHubNode.TryGetBitFieldParam(sFndCLIWrapper.ParameterKeys.OptionRegister, out IBitFieldParam param);
            AllMotors = param != null && param.TryGetField("MotorsAvail", out IParamField field) && field.Value == 3;

            // One usage manager is created here and passed to all four controls, so I/O conflicts
            // are tracked across every motor of the hub.
            m_usageManager = new IoHubUsageManager(ipHubNode);
            // Motor0 is the initial selection, and it is within range whether or not AllMotors is
            // set.
            m_selectedMotor = MotorNum.Motor0;

            // All four controls are built even when AllMotors is false. Only the range accepted by
            // SelectedMotor is narrowed.
            Motor0IoConfigControl = new IoHubMotorConfigControlVM(node, MotorNum.Motor0, m_usageManager);
            Motor1IoConfigControl = new IoHubMotorConfigControlVM(node, MotorNum.Motor1, m_usageManager);
            Motor2IoConfigControl = new IoHubMotorConfigControlVM(node, MotorNum.Motor2, m_usageManager);
            Motor3IoConfigControl = new IoHubMotorConfigControlVM(node, MotorNum.Motor3, m_usageManager);
        }

        /// <inheritdoc cref="IRebindToActiveNode.AllowedNodes" />
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes =>
            new List<sFndCLIWrapper.cliNodeIds>
            {
                sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB
            };

        /// <summary>This member designates if this instance of the window allows access to all motors or only the first.</summary>
        public bool AllMotors { get; }

        /// <summary>This member hold s the motor number which is linked to the view model of the window that is being shown/has been shown.</summary>
        public MotorNum SelectedMotor
        {
            get => m_selectedMotor;
            set
            {
                // Values are compared by integer value. The accepted range is Motor0 through
                // Motor3 when AllMotors is true, and Motor0 through Motor1 otherwise. For example,
                // selecting Motor2 without AllMotors is refused.
                if ((int)value < (int)MotorNum.Motor0 || (int)value > (int)(AllMotors ? MotorNum.Motor3 : MotorNum.Motor1))
                {
                    // out of range selection is rejected and the view is refreshed with the current value
                    OnPropertyChanged(nameof(SelectedMotor));
                    return;
                }

                // SetProperty stores the value and raises a notification only when it differs from
                // the current selection.
                SetProperty(ref m_selectedMotor, value);
            }
        }

        /// <summary>This property refers to the view model of configurator window for the specified motor in the window.</summary>
        public IoHubMotorConfigControlVM Motor0IoConfigControl { get; }

        /// <summary>This property refers to the view model of configurator window for the specified motor in the window.</summary>
        public IoHubMotorConfigControlVM Motor1IoConfigControl { get; }

        /// <summary>This property refers to the view model of configurator window for the specified motor in the window.</summary>
        public IoHubMotorConfigControlVM Motor2IoConfigControl { get; }

        /// <summary>This property refers to the view model of configurator window for the specified motor in the window.</summary>
        public IoHubMotorConfigControlVM Motor3IoConfigControl { get; }

        /// <summary>This member is a backing field for the <see cref="SelectedMotor"/>.</summary>
        private MotorNum m_selectedMotor;

        // member used to hold on to the view model that exhibits the IO usage
        private readonly IoHubUsageManager m_usageManager;

        /// <summary>
        /// Disposes the resources of this object.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> if managed objects should be disposed; otherwise, <see langword="false"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // dispose managed resources
                    Motor0IoConfigControl.Dispose();
                    Motor1IoConfigControl.Dispose();
                    Motor2IoConfigControl.Dispose();
                    Motor3IoConfigControl.Dispose();
                    // The usage manager is disposed last because each control removes its
                    // MotorConflictsChanged handler from it during its own Dispose.
                    m_usageManager.Dispose();
                }

                // set state to disposed for any subsequent calls
                m_disposed = true;
            }
        }

        /// <inheritdoc cref="IDisposable.Dispose()" />
        public void Dispose()
        {
            // relinquish resources/threads/closing connection here
            // do not change this code, put cleanup code in Dispose(bool disposing)
            Dispose(true);
            // Cleanup has already run through Dispose(true), so finalization is suppressed for
            // this instance.
            GC.SuppressFinalize(this);
        }

        // flag for garbage collector
        private bool m_disposed;
    }
}
