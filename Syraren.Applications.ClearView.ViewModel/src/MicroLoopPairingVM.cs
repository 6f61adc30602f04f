/*
 * Shows and controls two drive tuning procedures: accuracy enhancement and index-angle refinement.
 * It maps each one to Unpaired, Pairing or Paired. Changes to the AccEnhAmpl parameter, the
 * IndexVectorRefinement field and the two setups' running states feed UpdatePairing and
 * IndexRefinement_ValueChanged. These recompute the cached paired flags and raise notifications
 * for the states and for the derived availability properties. Access-level changes re-raise the
 * properties that depend on HasAccess. The commands start tunings, unpair by writing both values
 * back, or close after asking to abort running tunings. Dispose unsubscribes everything the
 * constructor attached.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Windows;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.ViewModel.Field;
using System.Windows.Threading;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.Model.Parameters;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class MicroLoopPairingVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// The values are numbered explicitly as 0, 1 and 2.
        /// </summary>
        public enum PairedState
        {
            Unpaired = 0,
            Pairing  = 1,
            Paired   = 2
        }

        private readonly INode                         m_node;
        
        // Booleans to track the state of the tuning when refreshing. 
        private readonly IParameter<int>               m_accEnhAmpl;
        /// <summary>
        /// A field view model created in the constructor from the node's IndexVectorRefinement
        /// field. It is owned here and disposed in Dispose.
        /// </summary>
        private readonly IFieldVM                      m_indexRefinement;
        /// <summary>
        /// True only when AccEnhAmpl is at least 0 and its setup is not running. It is recomputed
        /// in UpdatePairing.
        /// </summary>
        private          bool                          m_accEnhPaired;
        /// <summary>
        /// True only when the refinement field is true and its setup is not running. It is
        /// recomputed in IndexRefinement_ValueChanged and UpdatePairing.
        /// </summary>
        private          bool                          m_roPaired;
        /// <summary>
        /// Null until CloseClick sets it.
        /// </summary>
        private          bool?                         m_dialogResult;

        //External Parameters/Fields needed to track changes in the control. Tuned incorrectly externally.
        private readonly ITuningSetup                  m_accEnhSetup;
        /// <summary>
        /// The index-angle tuning setup. Its running state and initial-move event drive the
        /// refinement state.
        /// </summary>
        private readonly ITuningSetup                  m_roSetup;

        //Used during design time only.
        public MicroLoopPairingVM() : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        { }

        /// <summary>
        /// Constructs a new instance of <see cref="MicroLoopPairingVM"/>
        /// </summary>
        /// <param name="node">Node to 'refresh' and keep up to date.</param>
        /// <param name="fieldVMFactory">FieldVMFactory that will be provided if oneis not provided in the constructor</param>
        /// <exception cref="ArgumentNullException">Thrown when a <see cref="INode"/> is not provided</exception>
        /// <exception cref="ArgumentException">Thrown when a given node does no support proper commands or paramters</exception>
        /// <exception cref="NotSupportedException">Thrown when a given node does not have a <see cref="ITuningSetup"/> command</exception>
        internal MicroLoopPairingVM(Model.Nodes.INode node, IFieldVMFactory fieldVmFactory)
        {
            // Checked first because every later step reads from the node.
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            m_node = node;
            m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(NodeAccessLevel_AccessLevelChanged);

            // Both the AccEnhAmpl parameter and the IndexVectorRefinement field of ConfigHardware
            // must exist; if either is missing, construction fails with ArgumentException.
            if (!m_node.TryGetParam(ParameterKeys.AccEnhAmpl, out IParameter<int> accEnhAmpl) ||
                !m_node.TryGetField(ParameterKeys.ConfigHardware, nameof(ConfigHardware.IndexVectorRefinement), out IParamField indexRefinement))
            {
                throw new ArgumentException(
                    $"Node must support the AccEnhAmpl, and ConfigHardware parameters",
                    nameof(node));
            }

            // The `is not` pattern also rejects a null setup, so m_accEnhSetup is never null after
            // construction.
            if (m_node.AccuracyEnhancementSetup is not ITuningSetup accEnhSetup)
            {
                throw new NotSupportedException($"Window not supported if there is no AccuraccyEnhancementSetup");
            }

            if (m_node.RORefinementSetup is not ITuningSetup roSetup)
            {
                throw new NotSupportedException($"Window not supported if there is no ROSetup");
            }

            m_accEnhAmpl = accEnhAmpl;
            m_accEnhSetup = accEnhSetup;
            // A new amplitude value and a start or stop of the accuracy tuning both re-run
            // UpdatePairing.
            m_accEnhAmpl.ValueChanged.AddHandler(UpdatePairing);
            m_accEnhSetup.RunningStateChanged.AddHandler(UpdatePairing);

            m_indexRefinement = fieldVmFactory.Create(indexRefinement);
            m_roSetup = roSetup;
            m_indexRefinement.ValueChanged.AddHandler(IndexRefinement_ValueChanged);
            // A start or stop of index tuning also goes to UpdatePairing. That method recomputes
            // m_roPaired from the field's current value.
            m_roSetup.RunningStateChanged.AddHandler(UpdatePairing);
            m_roSetup.InitialMoveComplete.AddHandler(RoSetup_InitialMoveComplete);

            // Sets both states before any command exists. The second call then recomputes
            // m_roPaired and the refinement state from the field's current value.
            UpdatePairing(this, EventArgs.Empty);
            IndexRefinement_ValueChanged(this, EventArgs.Empty);

            // Every command lambda checks m_disposed first, so a click that arrives after disposal
            // does nothing.
            TuneAccuracyEnhancementClick = new RelayCommandWrapper(() =>
                {
                    if (m_disposed)
                    {
                        return;
                    }
                    // The message box function is passed so the setup can show its own prompts.
                    m_accEnhSetup.StartSetup(App.ShowMessageBox);
                });

            TuneIndexRefinementClick = new RelayCommandWrapper(() =>
                {
                    if (m_disposed)
                    {
                        return;
                    }
                    m_roSetup.StartSetup(App.ShowMessageBox);
                });

            UnpairClick = new RelayCommandWrapper(() =>
            {
                if (m_disposed)
                {
                    return;
                }
                //No need for validation of writes, as there is no state where there is NOT access to write to these parameters.
                m_accEnhAmpl.ValueSetRequest(-1);
                // A false field makes IndexRefinement_ValueChanged report Unpaired.
                m_indexRefinement.ValueBool = false;
            });

            CloseClick = new RelayCommandWrapper(() =>
                {
                    if (!m_disposed && VerifyClose())
                    {
                        // Only set when VerifyClose allows the close, and only ever to false.
                        // SetProperty raises the change that the view observes.
                        DialogResult = false;
                    }
                });
        }

        /// <summary>
        /// A new list is built on every read, and only the NODEID_CP id is accepted.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes =>
            new List<cliNodeIds>
            {
                cliNodeIds.NODEID_CP,
            };

        private void NodeAccessLevel_AccessLevelChanged(object sender, EventArgs args)
        {
            //Handle because access level is only proper/true when connected to a proper node
            OnPropertyChanged(nameof(HasAccess));
            // PairingAvailable and UnpairingAvailable are computed from HasAccess on each read, so
            // bindings must be told to re-read them.
            OnPropertyChanged(nameof(PairingAvailable));
            OnPropertyChanged(nameof(UnpairingAvailable));
        }

        /// <summary>
        /// Requires Level2 or higher and a node whose id is NODEID_CP; at a lower level, or on
        /// another node type, every pairing action is unavailable.
        /// </summary>
        public bool HasAccess => m_node.NodeAccessLevel.Current >= cliNodeAccessLevel.FULL && 
                                 m_node.NodeID == cliNodeIds.NODEID_CP;

        public PairedState AccuracyEnahancementPairedState { get; private set; }
        public CommunityToolkit.Mvvm.Input.IRelayCommand TuneAccuracyEnhancementClick { get; }

        public PairedState RORefinementPairedState { get; private set; }

        private void IndexRefinement_ValueChanged(object sender, EventArgs e)
        {
            // Running takes priority: while tuning runs the state is Pairing and the flag is
            // false, even if the field already reads true.
            m_roPaired = m_indexRefinement.ValueBool && !m_roSetup.Running;
            if (m_roSetup.Running)
            {
                RORefinementPairedState = PairedState.Pairing;
            }
            else if (m_roPaired)
            {
                RORefinementPairedState = PairedState.Paired;
            }
            else
            {
                RORefinementPairedState = PairedState.Unpaired;
            }

            OnPropertyChanged(nameof(RORefinementPairedState));
            OnPropertyChanged(nameof(PairingAvailable));
            OnPropertyChanged(nameof(UnpairingAvailable));
        }

        /// <summary>
        /// After this the field reads true, so once tuning stops IndexRefinement_ValueChanged can
        /// report Paired.
        /// </summary>
        private void RoSetup_InitialMoveComplete(object sender, EventArgs e)
        {
            // Set value here. Changed event is raised regardless of value changing.
            m_indexRefinement.ValueBool = true;
        }

        public CommunityToolkit.Mvvm.Input.IRelayCommand TuneIndexRefinementClick { get; }

        private void UpdatePairing(object sender, EventArgs args)
        {
            // For example, an amplitude of 3 with no tuning running gives Paired, the same
            // amplitude during tuning gives Pairing, and -1 gives Unpaired.
            m_accEnhPaired = m_accEnhAmpl.Value >= 0 && !m_accEnhSetup.Running;
            if (m_accEnhSetup.Running)
            {
                AccuracyEnahancementPairedState = PairedState.Pairing;
            }
            else if (m_accEnhPaired)
            {
                AccuracyEnahancementPairedState = PairedState.Paired;
            }
            else
            {
                AccuracyEnahancementPairedState = PairedState.Unpaired;
            }
            base.OnPropertyChanged(nameof(AccuracyEnahancementPairedState));

            // The refinement state reads the field again to recompute m_roPaired.
            m_roPaired = m_indexRefinement.ValueBool && !m_roSetup.Running;
            if (m_roSetup.Running)
            {
                RORefinementPairedState = PairedState.Pairing;
            }
            else if (m_roPaired)
            {
                RORefinementPairedState = PairedState.Paired;
            }
            else
            {
                RORefinementPairedState = PairedState.Unpaired;
            }
            base.OnPropertyChanged(nameof(RORefinementPairedState));

            OnPropertyChanged(nameof(PairingAvailable));
            OnPropertyChanged(nameof(UnpairingAvailable));
        }

        /// <summary>
        /// Blocks starting either tuning while either one is running.
        /// </summary>
        public bool PairingAvailable => HasAccess && !m_accEnhSetup.Running && !m_roSetup.Running;
        /// <summary>
        /// Unpairing is offered when at least one of the two procedures is paired.
        /// </summary>
        public bool UnpairingAvailable => HasAccess && (m_accEnhPaired || m_roPaired);
        public CommunityToolkit.Mvvm.Input.IRelayCommand UnpairClick { get; }
        public CommunityToolkit.Mvvm.Input.IRelayCommand CloseClick { get; }

        /// <summary>
        /// Prompts user to abort and stops tunings
        /// </summary>
        /// <returns>false if use wants to cancel the close.</returns>
        private bool VerifyClose()
        {
            // Index tuning is checked before accuracy tuning. If both are running, answering Yes
            // then No aborts index tuning, leaves accuracy tuning running and cancels the close.
            if (m_roSetup.Running)
            {
                // The default button is No, so confirming without choosing keeps the tuning
                // running and cancels the close.
                if (App.ShowMessageBox(
                        new MessageBoxParamGroup(
                            text: "Index Angle tuning active. Would you like to abort?",
                            caption: "Pairing in Progress",
                            button: MessageBoxButton.YesNo,
                            icon: MessageBoxImage.Question,
                            defaultResult: MessageBoxResult.No
                            )
                        ) == MessageBoxResult.Yes)
                {
                    m_roSetup.AbortSetup();
                }
                else
                {
                    return false;
                }
            }

            if (m_accEnhSetup.Running)
            {
                if (App.ShowMessageBox(
                        new MessageBoxParamGroup(
                            text: "Accuracy Enhancement tuning active. Would you like to abort?",
                            caption: "Pairing in Progress",
                            button: MessageBoxButton.YesNo,
                            icon: MessageBoxImage.Question,
                            defaultResult: MessageBoxResult.No
                            )
                        ) == MessageBoxResult.Yes)
                {
                    m_accEnhSetup.AbortSetup();
                }
                else
                {
                    return false;
                }
            }
            // Reached when nothing was running or every running tuning was aborted.
            return true;
        }

        public bool? DialogResult
        {
            get { return m_dialogResult; }
            private set => SetProperty(ref m_dialogResult, value);
        }
        
        private bool m_disposed;
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Each handler attached in the constructor is removed, so later node events no
                    // longer reach this instance.
                    m_node.NodeAccessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevel_AccessLevelChanged);
                    m_accEnhAmpl.ValueChanged.RemoveHandler(UpdatePairing);
                    m_accEnhSetup.RunningStateChanged.RemoveHandler(UpdatePairing);
                    m_indexRefinement.ValueChanged.RemoveHandler(IndexRefinement_ValueChanged);
                    m_roSetup.RunningStateChanged.RemoveHandler(UpdatePairing);
                    m_roSetup.InitialMoveComplete.RemoveHandler(RoSetup_InitialMoveComplete);
                    // Only the field view model created here is disposed. The parameter and setups
                    // are only unsubscribed.
                    m_indexRefinement.Dispose();
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
