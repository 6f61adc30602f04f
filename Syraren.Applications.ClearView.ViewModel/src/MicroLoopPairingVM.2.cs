/*
 * Backs a dialog that pairs two tuning features on a node, accuracy enhancement and index
 * refinement, each driven by its own ITuningSetup. A feature's state comes from a node value plus
 * whether its setup is running: Pairing while running, Paired when the value says so, otherwise
 * Unpaired. Parameter, field, setup and access-level events all feed UpdatePairing,
 * IndexRefinement_ValueChanged or the access handler, which recompute cached flags and raise
 * notifications for the states and the availability properties. Commands start a tuning, unpair by
 * writing both values, or close the dialog after offering to abort running setups.
 */
namespace Syraren.Applications.ClearView.ViewModel;

using Model.Nodes;
using System;
using System.Windows;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;
using Tuning = Syraren.Applications.ClearView.Model.Nodes.Tuning;

public class MicroLoopPairingVM : ObservableObject, IRebindToActiveNode
{
	public enum PairedState
	{
		Unpaired,
		Pairing,
		Paired
	}

	private readonly INode m_node;
	private readonly IParameter<int> m_accEnhAmpl;
	private bool m_accEnhPaired;
	private readonly IFieldVM m_indexRefinement;
	private bool m_roPaired;
	private bool? m_dialogResult;

	private readonly Tuning.ITuningSetup m_accEnhSetup;
	private readonly Tuning.ITuningSetup m_roSetup;


	public MicroLoopPairingVM() : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance) { }

	// Ctors
	internal MicroLoopPairingVM(INode node, IFieldVMFactory fieldViewModelFactory)
	{
		// error checking
		if (node == null) throw new ArgumentNullException(nameof(node));

		m_node = node;
		m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(NodeAccessLevel_AccessLevelChanged);

		// The node must expose both the AccEnhAmpl parameter and the IndexVectorRefinement field
		// of ConfigHardware; otherwise construction fails with an ArgumentException.
		if (!m_node.TryGetParam<int>(ParameterKeys.AccEnhAmpl, out var accEnhaParam)
			|| !m_node.TryGetField(ParameterKeys.ConfigHardware, "IndexVectorRefinement", out var roEnabledParm))
		{
			throw new ArgumentException("Node must support the AccEnhAmpl, and ConfigHardware parameters", nameof(node));
		}

		m_accEnhAmpl = accEnhaParam;
		m_accEnhSetup = m_node.AccuracyEnhancementSetup;
		m_accEnhAmpl.ValueChanged.AddHandler(UpdatePairing);
		m_accEnhSetup.RunningStateChanged.AddHandler(UpdatePairing);

		m_indexRefinement = fieldViewModelFactory.Create(roEnabledParm);
		m_roSetup = m_node.RORefinementSetup;
		m_indexRefinement.ValueChanged.AddHandler(IndexRefinement_ValueChanged);
		m_roSetup.RunningStateChanged.AddHandler(UpdatePairing);
		m_roSetup.InitialMoveComplete.AddHandler(RoSetup_InitialMoveComplete);

		// Computes the initial states before any event fires, so bindings start with correct
		// values.
		UpdatePairing(this, EventArgs.Empty);
		IndexRefinement_ValueChanged(this, EventArgs.Empty);

		TuneAccuracyEnhancementClick = new RelayCommand(() =>
		{
			if (IsDisposed) return;
			m_accEnhSetup.StartSetup(App.ShowMessageBox);
		});

		TuneIndexRefinementClick = new RelayCommand(() =>
		{
			if (IsDisposed) return;
			m_roSetup.StartSetup(App.ShowMessageBox);
		});

		UnpairClick = new RelayCommand(() =>
		{
			if (IsDisposed) return;
			// UpdatePairing treats only amplitudes of zero or more as paired, so writing -1 makes
			// accuracy enhancement read as Unpaired; clearing the field does the same for
			// refinement.
			m_accEnhAmpl.ValueSetRequest(-1);
			m_indexRefinement.ValueBool = false;
		});

		CloseClick = new RelayCommand(() =>
		{
			if (IsDisposed) return;

			// DialogResult is set to false only when no tuning is running or the user agreed to
			// abort each running one.
			if (VerifyClose())
				DialogResult = false;
		});
	}

	private void NodeAccessLevel_AccessLevelChanged(object sender, EventArgs args)
	{
		OnPropertyChanged(nameof(HasAccess));
		OnPropertyChanged(nameof(PairingAvailable));
		OnPropertyChanged(nameof(UnpairingAvailable));
	}

	/// <summary>
	/// Requires Advanced access or higher and the ClearPath_MC hardware platform; both availability
	/// properties depend on this, hence their notifications on access changes.
	/// </summary>
	public bool HasAccess => m_node.NodeAccessLevel.Current >= UserLevel.Advanced
		&& m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.ClearPath_MC;

	public PairedState AccuracyEnahancementPairedState { get; private set; }
	public IRelayCommand TuneAccuracyEnhancementClick { get; }

	public PairedState RORefinementPairedState { get; private set; }
	private void IndexRefinement_ValueChanged(object sender, EventArgs e)
	{
		// Refinement counts as paired only when the field is true and its setup is idle; for
		// example, the field true while tuning runs gives Pairing, not Paired.
		m_roPaired = m_indexRefinement.ValueBool && !m_roSetup.Running;
		if (m_roSetup.Running)
			RORefinementPairedState = PairedState.Pairing;
		else if (m_roPaired)
			RORefinementPairedState = PairedState.Paired;
		else
			RORefinementPairedState = PairedState.Unpaired;
		OnPropertyChanged(nameof(RORefinementPairedState));
		OnPropertyChanged(nameof(PairingAvailable));
		OnPropertyChanged(nameof(UnpairingAvailable));
	}
	/// <summary>
	/// Enables index refinement on the node as soon as the setup's initial move has completed.
	/// </summary>
	private void RoSetup_InitialMoveComplete(object sender, EventArgs e) { m_indexRefinement.ValueBool = true; }
	public IRelayCommand TuneIndexRefinementClick { get; }


	/// <summary>
	/// Shared handler for the amplitude parameter and both setups' running-state events, so it
	/// recomputes both features. Example: amplitude 3 with the setup idle gives Paired, amplitude
	/// -1 gives Unpaired, and any amplitude while the setup runs gives Pairing.
	/// </summary>
	private void UpdatePairing(object sender, EventArgs args)
	{
		m_accEnhPaired = m_accEnhAmpl.Value >= 0 && !m_accEnhSetup.Running;

		if (m_accEnhSetup.Running)
			AccuracyEnahancementPairedState = PairedState.Pairing;
		else if (m_accEnhPaired)
			AccuracyEnahancementPairedState = PairedState.Paired;
		else
			AccuracyEnahancementPairedState = PairedState.Unpaired;
		OnPropertyChanged(nameof(AccuracyEnahancementPairedState));

		// Repeats the refinement logic so that state also follows the refinement setup starting
		// and stopping, not only field changes.
		m_roPaired = m_indexRefinement.ValueBool && !m_roSetup.Running;
		if (m_roSetup.Running)
			RORefinementPairedState = PairedState.Pairing;
		else if (m_roPaired)
			RORefinementPairedState = PairedState.Paired;
		else
			RORefinementPairedState = PairedState.Unpaired;
		OnPropertyChanged(nameof(RORefinementPairedState));

		OnPropertyChanged(nameof(PairingAvailable));
		OnPropertyChanged(nameof(UnpairingAvailable));
	}

	/// <summary>
	/// True only when access is granted and both setups are idle.
	/// </summary>
	public bool PairingAvailable => HasAccess && !m_accEnhSetup.Running && !m_roSetup.Running;
	/// <summary>
	/// Reads the flags cached by the last recompute, not the live parameter values.
	/// </summary>
	public bool UnpairingAvailable => HasAccess && (m_accEnhPaired || m_roPaired);
	public IRelayCommand UnpairClick { get; }
	public IRelayCommand CloseClick { get; }

	private bool VerifyClose()
	{
		// Running setups are offered for abort in turn, refinement first; declining either keeps
		// the dialog open, but a refinement abort already done is not undone if the user then
		// declines the accuracy prompt.
		if (m_roSetup.Running)
		{
			if (App.ShowMessageBox(new MessageBoxParamGroup("Index Angle tuning active. Would you like to abort?", "Pairing in Progress",
				MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes)) == MessageBoxResult.Yes)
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
			if (App.ShowMessageBox(new MessageBoxParamGroup("Accuracy Enhancement tuning active. Would you like to abort?",
				"Pairing in Progress", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes)) == MessageBoxResult.Yes)
				m_accEnhSetup.AbortSetup();
			else
				return false;
		}
		return true;
	}

	public bool? DialogResult
	{
		get => m_dialogResult;
		private set => SetProperty(ref m_dialogResult, value);
	}

	protected override void Dispose(bool disposing)
	{
		if (IsDisposed) return;
		base.Dispose(disposing);

		if (!disposing) return;

		// Removes each handler attached in the constructor before disposing the field view model
		// and the four commands it created.
		m_node.NodeAccessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevel_AccessLevelChanged);
		m_accEnhAmpl.ValueChanged.RemoveHandler(UpdatePairing);
		m_accEnhSetup.RunningStateChanged.RemoveHandler(UpdatePairing);
		m_indexRefinement.ValueChanged.RemoveHandler(IndexRefinement_ValueChanged);
		m_roSetup.RunningStateChanged.RemoveHandler(UpdatePairing);
		m_roSetup.InitialMoveComplete.RemoveHandler(RoSetup_InitialMoveComplete);
		m_indexRefinement.Dispose();

		TuneAccuracyEnhancementClick.Dispose();
		TuneIndexRefinementClick.Dispose();
		UnpairClick.Dispose();
		CloseClick.Dispose();
	}
}
