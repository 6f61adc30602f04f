/*
 * Builds the view model behind a window for an IP-native motion controller node. It gathers
 * parameter view models for the control and status words, the operating mode request and actual
 * mode, profile acceleration and deceleration, and the position, velocity and torque targets. It
 * also builds field view models for the visible bits of the controlword and statusword. Everything
 * is created once in the constructor from the node and two factories, then exposed as get-only
 * properties for binding. Dispose calls Dispose on every parameter and field view model built
 * here, and a flag makes repeated calls do nothing.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    ///     Viewmodel to the Ip Motion Controller Window on the IPNode
    /// </summary>
    public class IpMotionControllerWindowVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose(bool) call so that later calls skip disposing the view models a
        /// second time.
        /// </summary>
        bool m_disposed;

        /// <summary>
        ///     Ctor
        /// </summary>
        public IpMotionControllerWindowVM()
            : this(
                ClearView.Instance.NetworkTree.ActiveNode,
                Parameter.ParamVMFactory.Instance,
                Field.FieldVMFactory.Instance
            )
        {
        }

        /// <summary>
        ///     Ctor
        /// </summary>
        public IpMotionControllerWindowVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            // The pattern match does two jobs: it rejects any node that is not an IIpNativeNode,
            // null included, and it yields the typed n the parameter factory needs. On rejection
            // the constructor throws before any property is set.
            if (node is not IIpNativeNode n)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Each TryCreate returns a pair; only Item2, the view model, is kept, and the first
            // element is never looked at.
            Controlword = paramVmFactory.TryCreate(n, ParameterKeys.PNID_IP_CONTROLWORD).Item2;
            Statusword = paramVmFactory.TryCreate(n, ParameterKeys.PNID_IP_STATUSWORD).Item2;
            OpModeReq = paramVmFactory.TryCreate(n, ParameterKeys.PNID_IP_OP_MODE_REQUEST).Item2;
            OpMode = paramVmFactory.TryCreate(n, ParameterKeys.peCurrentOpMode).Item2;
            ProfiledAccel = paramVmFactory.TryCreate(n, ParameterKeys.U_PROFILE_MOVE_ACCEL).Item2;
            ProfiledDecel = paramVmFactory.TryCreate(n, ParameterKeys.PNID_IP_PROF_DECEL).Item2;
            PpTargetPosition = paramVmFactory.TryCreate(n, ParameterKeys.PNID_IP_TARGET_POS).Item2;
            TargetVelocity = paramVmFactory.TryCreate(n, ParameterKeys.U_PROFILE_MOVE_VELMAX).Item2;
            PtTargetTorque = paramVmFactory.TryCreate(n, ParameterKeys.PNID_IP_TARGET_TORQUE).Item2;

            // The list is always created, so a binding sees an empty list rather than null when
            // the node has no controlword bit-field parameter.
            ControlwordFields = new List<IFieldVM>();
            if (node.TryGetBitFieldParam(ParameterKeys.PNID_IP_CONTROLWORD, out Syraren.Applications.ClearView.Model.Parameters.IBitFieldParam cwField))
            {
                // Only fields marked Visible get a view model, added in the order GetAllFields
                // yields them, so hidden bits never appear in the window. These field view models
                // come from the shared FieldVMFactory instance with a null second argument, not
                // from the fieldVmFactory passed in.
                foreach (var field in cwField.GetAllFields())
                {
                    if (field.Visible)
                    {
                        ControlwordFields.Add(FieldVMFactory.Instance.Create(field, null));
                    }
                }
            }

            // Same Visible filtering as for the controlword, applied to the statusword's bit
            // fields.
            StatuswordFields = new List<IFieldVM>();
            if (node.TryGetBitFieldParam(ParameterKeys.PNID_IP_STATUSWORD, out Syraren.Applications.ClearView.Model.Parameters.IBitFieldParam swField))
            {
                foreach (var field in swField.GetAllFields())
                {
                    if (field.Visible)
                    {
                        StatuswordFields.Add(FieldVMFactory.Instance.Create(field, null));
                    }
                }
            }

            // These four pick single fields out of the controlword by name through the injected
            // factory, again keeping only Item2 of the returned pair.
            PpProfileMoveType = fieldVmFactory.TryCreate(node, ParameterKeys.PNID_IP_CONTROLWORD, "PP Profile Move Type").Item2;
            PpProfileMoveTypeMoveStyle = fieldVmFactory.TryCreate(node, ParameterKeys.PNID_IP_CONTROLWORD, "PP Relative Move Style").Item2;
            PpImmediateMove = fieldVmFactory.TryCreate(node, ParameterKeys.PNID_IP_CONTROLWORD, "PP Immediate Move").Item2;
            PpNewSetPoint = fieldVmFactory.TryCreate(node, ParameterKeys.PNID_IP_CONTROLWORD, "PP New Set Point").Item2;
        }

        #region // IRebindToActiveNode

        /// <summary>
        /// List of the Node Types this class has controls for
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds> {cliNodeIds.NODEID_IP_NATIVE};

        #endregion

        #region // Properties

        /// <summary>
        /// Controlword combined parameter
        /// </summary>
        public IParameterVM Controlword { get; }

        /// <summary>
        /// Controlword combined parameter's fields
        /// </summary>
        public IList<IFieldVM> ControlwordFields { get; }

        /// <summary>
        /// Statusword combined parameter
        /// </summary>
        public IParameterVM Statusword { get; }

        /// <summary>
        /// Statusword combined paramter's fields
        /// </summary>
        public IList<IFieldVM> StatuswordFields { get; }

        /// <summary>
        /// Operation Mode Request parameter
        /// </summary>
        public IParameterVM OpModeReq { get; }

        /// <summary>
        /// Operation Mode parameter
        /// </summary>
        public IParameterVM OpMode { get; }

        /// <summary>
        /// Profiled Accelerator parameter
        /// </summary>
        public IParameterVM ProfiledAccel { get; }

        /// <summary>
        /// Profiled Decelerator parameter
        /// </summary>
        public IParameterVM ProfiledDecel { get; }

        /// <summary>
        /// Position Profile Mode Target Position parameter
        /// </summary>
        public IParameterVM PpTargetPosition { get; }

        /// <summary>
        /// Target Velocity Parameter
        /// </summary>
        public IParameterVM TargetVelocity { get; }

        /// <summary>
        /// Target Torque Parameter
        /// </summary>
        public IParameterVM PtTargetTorque { get; }

        /// <summary>
        /// Controlword Position Profile Move Type Field
        /// </summary>
        public IFieldVM PpProfileMoveType { get; }

        /// <summary>
        /// Controlword Position Profile Move Type Relative Move Style Field
        /// </summary>
        public IFieldVM PpProfileMoveTypeMoveStyle { get; }

        /// <summary>
        /// Controlword Position Profile Immediate Move Field
        /// </summary>
        public IFieldVM PpImmediateMove { get; }

        /// <summary>
        /// Controlword Position Profile New Set Point Field
        /// </summary>
        public IFieldVM PpNewSetPoint { get; }
        #endregion

        #region IDisposable

        /// <summary>
        ///     Disposes of resources used by this instance.
        /// </summary>
        /// <param name="disposing">
        ///     true to release both managed and unmanaged resources; false to release only unmanaged
        ///     resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes Dispose idempotent: a second call finds m_disposed set and does nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    Controlword.Dispose();
                    Statusword.Dispose();
                    OpModeReq.Dispose();
                    OpMode.Dispose();
                    ProfiledAccel.Dispose();
                    ProfiledDecel.Dispose();
                    PpTargetPosition.Dispose();
                    TargetVelocity.Dispose();
                    PtTargetTorque.Dispose();
                    foreach (var field in ControlwordFields)
                    {
                        field.Dispose();
                    }
                    foreach (var field in StatuswordFields)
                    {
                        field.Dispose();
                    }
                    PpProfileMoveType.Dispose();
                    PpProfileMoveTypeMoveStyle.Dispose();
                    PpImmediateMove.Dispose();
                    PpNewSetPoint.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        ///     Disposes of resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Runs the managed cleanup path, then tells the garbage collector that no finalizer
            // work remains for this instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion // IDisposable
    }
}
