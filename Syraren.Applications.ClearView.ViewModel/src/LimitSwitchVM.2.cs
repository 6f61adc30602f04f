/*
 * A view model for a dialog that sets up two drive inputs, A and B, as limit sensors. For each
 * input it reads four shadow fields (positive and negative limit, each in a normal and an inverted
 * form) and derives a nullable polarity, a direction, a summary sentence and a shared warning
 * flag. Change handlers on the shadows keep these derived values current, and each refresh
 * recomputes polarity before direction because direction reads polarity. On OK it validates,
 * rewrites all eight shadows from the chosen polarity and direction, sets the low bit of the limit
 * mode, derives the two output-source flags and commits every shadow. Dispose removes the handlers
 * and disposes the fields.
 */
#region
using System;
using System.Collections.Generic;
using System.Windows;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Settings;
using Syraren.Applications.ClearView.Model.Units;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
#endregion

namespace Syraren.Applications.ClearView.ViewModel
{
	public class LimitSwitchVM : ObservableObject, IRebindToActiveNode
	{
		private readonly Model.Nodes.AccessLevel.INodeAccessLevel
			m_nodeAccessLevel; // to watch when the user's access level changes, to enable/disable this function.

		private const string DIRECTION_WARNING = "Please choose the stop direction for Input {0}.\n";

		private const string POLARITY_WARNING =
			"Please choose when to stop for Input {0}.\n";

		//Linked parameter fields 
		private readonly IParamField m_currentOpMode;
		private readonly IFieldShadowVM m_limitSwitchMode;

		private readonly IFieldShadowVM m_featPosLimA;
		private readonly IFieldShadowVM m_featPosLimANot;
		private readonly IFieldShadowVM m_featNegLimA;
		private readonly IFieldShadowVM m_featNegLimANot;
		private readonly IFieldShadowVM m_featPosLimB;
		private readonly IFieldShadowVM m_featPosLimBNot;
		private readonly IFieldShadowVM m_featNegLimB;
		private readonly IFieldShadowVM m_featNegLimBNot;

		private readonly IFieldShadowVM m_outSrcPosLim;
		private readonly IFieldShadowVM m_outSrcNegLim;

		/// <summary>
		/// The key is the polarity value (InputAInverted/InputBInverted): true means the stop
		/// happens when the input turns off, matching the "Off" word that SummaryItems picks for an
		/// inverted input.
		/// </summary>
		public IReadOnlyDictionary<bool, string> LimitSwitchPolarityDictionary { get; } =
			new Dictionary<bool, string>
			{
				{ true, "Turns Off" }, { false, "Turns On" }
			};

		/// <summary>
		/// Null means polarity is unknown: the input is not enabled as a limit sensor, or none of
		/// its four feature fields is set.
		/// </summary>
		private bool? m_inputAInverted;
		private bool? m_inputBInverted;
		private LimitSwitchDirection m_limitInputADirection = LimitSwitchDirection.None;
		private LimitSwitchDirection m_limitInputBDirection = LimitSwitchDirection.None;

		private bool m_warningTriangleVisible;

		private readonly RelayCommand m_okCmd;
		private readonly RelayCommand m_cancelCmd;

		/// <summary>
		/// Stays null until OK or Cancel sets it; a failed validation in OkCommand leaves it
		/// unchanged.
		/// </summary>
		private bool? m_dialogResult;

		/// <summary>
		/// Parameterless form binds to the network tree's active node and the shared field factory.
		/// </summary>
		public LimitSwitchVM() : this(ClearView.Instance.NetworkTree.ActiveNode,
			Field.FieldVMFactory.Instance)
		{
		}

		/// <summary>
		/// Throws if the node is null or if it has no "Mode" field under the given key.
		/// </summary>
		public LimitSwitchVM(Model.Nodes.INode node, IFieldVMFactory fieldViewModelFactory)
		{
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			if (!node.TryGetField((sFndCLIWrapper.ParameterKeys)171,
				"Mode",
				out IParamField modeField))
			{
				throw new ArgumentNullException("Current Op Mode");
			}

			m_currentOpMode = modeField;

			m_okCmd = new RelayCommand(() => OkCommand());
			m_cancelCmd = new RelayCommand(() => DialogResult = false);

			m_nodeAccessLevel = node.NodeAccessLevel;
			// Access level changes only re-raise Enabled; the dialog's bindings read the new value
			// from the getter.
			m_nodeAccessLevel.AccessLevelChanged.AddHandler((s, e) =>
			{
				OnPropertyChanged(nameof(Enabled));
			});

			m_limitSwitchMode = fieldViewModelFactory.CreateShadow(node,
				(sFndCLIWrapper.ParameterKeys)171,
				"LimitMode",
				null);

			// The positive pair uses one key and the negative pair another; the four inputs on
			// each key are told apart only by field name.
			m_featPosLimA = fieldViewModelFactory.CreateShadow(node,
				(sFndCLIWrapper.ParameterKeys)403,
				"Input A");

			m_featPosLimANot = fieldViewModelFactory.CreateShadow(node,
				(sFndCLIWrapper.ParameterKeys)403,
				"Not Input A");

			m_featNegLimA = fieldViewModelFactory.CreateShadow(node,
				(sFndCLIWrapper.ParameterKeys)404,
				"Input A");

			m_featNegLimANot = fieldViewModelFactory.CreateShadow(node,
				(sFndCLIWrapper.ParameterKeys)404,
				"Not Input A");

			m_featPosLimB = fieldViewModelFactory.CreateShadow(node,
				(sFndCLIWrapper.ParameterKeys)403,
				"Input B");

			m_featPosLimBNot = fieldViewModelFactory.CreateShadow(node,
				(sFndCLIWrapper.ParameterKeys)403,
				"Not Input B");

			m_featNegLimB = fieldViewModelFactory.CreateShadow(node,
				(sFndCLIWrapper.ParameterKeys)404,
				"Input B");

			m_featNegLimBNot = fieldViewModelFactory.CreateShadow(node,
				(sFndCLIWrapper.ParameterKeys)404,
				"Not Input B");

			m_outSrcPosLim = fieldViewModelFactory.CreateShadow(node,
				(sFndCLIWrapper.ParameterKeys)390,
				"PosLimitHit");

			m_outSrcNegLim = fieldViewModelFactory.CreateShadow(node,
				(sFndCLIWrapper.ParameterKeys)390,
				"NegLimitHit");

			// These two are created with Create, not CreateShadow, and SaveChanges does not commit
			// them.
			InputAEnabled = fieldViewModelFactory.Create(node,
				(sFndCLIWrapper.ParameterKeys)413,
				"Input A as Limit Sensor");

			InputBEnabled = fieldViewModelFactory.Create(node,
				(sFndCLIWrapper.ParameterKeys)413,
				"Input B as Limit Sensor");

			m_currentOpMode.ValueChanged.AddHandler((s,
				e) => { OnPropertyChanged(nameof(IsDriveInStepAndDirectionMode)); });

			m_featPosLimA.ValueChanged.AddHandler(OnFeatPosLimAChanged);
			m_featPosLimANot.ValueChanged.AddHandler(OnFeatPosLimANotChanged);
			m_featNegLimA.ValueChanged.AddHandler(OnFeatNegLimAChanged);
			m_featNegLimANot.ValueChanged.AddHandler(OnFeatNegLimANotChanged);

			m_featPosLimB.ValueChanged.AddHandler(OnFeatPosLimBChanged);
			m_featPosLimBNot.ValueChanged.AddHandler(OnFeatPosLimBNotChanged);
			m_featNegLimB.ValueChanged.AddHandler(OnFeatNegLimBChanged);
			m_featNegLimBNot.ValueChanged.AddHandler(OnFeatNegLimBNotChanged);

			// Inverted must be computed before direction, since UpdateInputADirection reads
			// InputAInverted; the warning flag is computed last from both directions.
			UpdateInputAInverted();
			UpdateInputADirection();
			UpdateInputBInverted();
			UpdateInputBDirection();
			UpdateWarningTriangleVisible();
		}

		/// <summary>
		/// True at ServiceMode or any higher access level; when false, OkCommand writes nothing and
		/// only closes.
		/// </summary>
		public bool Enabled => m_nodeAccessLevel.Current >= Model.Nodes.AccessLevel.Level.ServiceMode;

		/// <summary>
		/// Re-raised by the mode field's change handler set up in the constructor.
		/// </summary>
		public bool IsDriveInStepAndDirectionMode => m_currentOpMode.Value == 11u ||
			m_currentOpMode.Value == 13u;

		public IFieldVM InputAEnabled { get; }
		public IFieldVM InputBEnabled { get; }

		//Inputs A & B =======================================================

		private void UpdateInputAInverted()
		{
			// Example: enabled with only NegLimANot set gives true; enabled with only PosLimA set
			// gives false; enabled with all four clear, or not enabled, gives null.
			if (InputAEnabled.ValueBool &&
				(m_featPosLimANot.ValueBool ||
					m_featNegLimANot.ValueBool ||
					m_featPosLimA.ValueBool ||
					m_featNegLimA.ValueBool))
				InputAInverted = m_featPosLimANot.ValueBool || m_featNegLimANot.ValueBool;
			else
				InputAInverted = null;

			// Raised on every call, whether or not the setter changed the value.
			OnPropertyChanged(nameof(InputAInverted));
		}

		public bool? InputAInverted
		{
			get => m_inputAInverted;
			set
			{
				// The summary is rebuilt on every set, even when the value is unchanged.
				SetProperty(ref m_inputAInverted, value);
				UpdateSummaryA();
			}
		}

		private void UpdateInputBInverted()
		{
			// Same rule as input A, applied to the B fields.
			if (InputBEnabled.ValueBool &&
				(m_featPosLimBNot.ValueBool ||
					m_featNegLimBNot.ValueBool ||
					m_featPosLimB.ValueBool ||
					m_featNegLimB.ValueBool))
				InputBInverted = m_featPosLimBNot.ValueBool || m_featNegLimBNot.ValueBool;
			else
				InputBInverted = null;

			OnPropertyChanged(nameof(InputBInverted));
		}

		public bool? InputBInverted
		{
			get => m_inputBInverted;
			set
			{
				SetProperty(ref m_inputBInverted, value);
				UpdateSummaryB();
			}
		}

		private void UpdateInputADirection()
		{
			// When the input is enabled but its polarity is null, the direction keeps its previous
			// value and no setter runs.
			if (!InputAEnabled.ValueBool)
				InputADirection = LimitSwitchDirection.None;
			else if (InputAInverted != null)
				InputADirection = InputAInverted == true
					? GetFeatureDirection(m_featPosLimANot, m_featNegLimANot)
					: GetFeatureDirection(m_featPosLimA, m_featNegLimA);
		}

		public LimitSwitchDirection InputADirection
		{
			get => m_limitInputADirection;
			set
			{
				// Every direction change refreshes both the shared warning and this input's
				// summary.
				SetProperty(ref m_limitInputADirection, value);
				UpdateWarningTriangleVisible();
				UpdateSummaryA();
			}
		}

		private void UpdateInputBDirection()
		{
			// Same rule as input A, applied to the B fields.
			if (!InputBEnabled.ValueBool)
				InputBDirection = LimitSwitchDirection.None;
			else if (InputBInverted != null)
				InputBDirection = InputBInverted == true
					? GetFeatureDirection(m_featPosLimBNot, m_featNegLimBNot)
					: GetFeatureDirection(m_featPosLimB, m_featNegLimB);
		}

		public LimitSwitchDirection InputBDirection
		{
			get => m_limitInputBDirection;
			set
			{
				SetProperty(ref m_limitInputBDirection, value);
				UpdateWarningTriangleVisible();
				UpdateSummaryB();
			}
		}

		/// <summary>
		/// Raised when both inputs stop the same direction. Example: both derived from a
		/// positive-only pair gives true; both None gives false.
		/// </summary>
		private void UpdateWarningTriangleVisible() => WarningTriangleVisible =
			m_limitInputADirection == m_limitInputBDirection &&
			m_limitInputADirection != LimitSwitchDirection.None;

		public bool WarningTriangleVisible
		{
			get => m_warningTriangleVisible;
			set => SetProperty(ref m_warningTriangleVisible, value);
		}

		/// <summary>
		/// The positive handlers also refresh the warning directly; the negative handlers rely on
		/// the direction setter, which refreshes it whenever a direction is assigned.
		/// </summary>
		private void OnFeatPosLimAChanged(object sender, EventArgs args)
		{
			UpdateInputAInverted();
			UpdateInputADirection();
			UpdateWarningTriangleVisible();
		}

		private void OnFeatPosLimANotChanged(object sender, EventArgs args)
		{
			UpdateInputAInverted();
			UpdateInputADirection();

			UpdateWarningTriangleVisible();
		}

		private void OnFeatNegLimAChanged(object sender, EventArgs args)
		{
			UpdateInputAInverted();
			UpdateInputADirection();
		}

		private void OnFeatNegLimANotChanged(object sender, EventArgs args)
		{
			UpdateInputAInverted();
			UpdateInputADirection();
		}

		private void OnFeatPosLimBChanged(object sender, EventArgs args)
		{
			UpdateInputBInverted();
			UpdateInputBDirection();
			UpdateWarningTriangleVisible();
		}

		private void OnFeatPosLimBNotChanged(object sender, EventArgs args)
		{
			UpdateInputBInverted();
			UpdateInputBDirection();

			UpdateWarningTriangleVisible();
		}

		private void OnFeatNegLimBChanged(object sender, EventArgs args)
		{
			UpdateInputBInverted();
			UpdateInputBDirection();
		}

		private void OnFeatNegLimBNotChanged(object sender, EventArgs args)
		{
			UpdateInputBInverted();
			UpdateInputBDirection();
		}

		public bool? DialogResult
		{
			get => m_dialogResult;
			private set => SetProperty(ref m_dialogResult, value);
		}

		/// <summary>
		/// Packs the two flags into the enum's number: positive adds 2, negative adds 1. Positive
		/// only gives 2, negative only gives 1, both give 3, neither gives 0.
		/// </summary>
		private LimitSwitchDirection GetFeatureDirection(IFieldVM featurePos,
			IFieldVM featureNeg) => (LimitSwitchDirection)((featurePos.ValueBool ? 2u : 0)
			| (featureNeg.ValueBool ? 1u : 0));

		private void UpdateOutSourceRegisters()
		{
			// The positive-limit output is set when either input stops CCW motion, the negative
			// one when either stops CW motion; both can be set at once.
			m_outSrcPosLim.ValueBool = InputADirection == LimitSwitchDirection.CCW ||
				InputBDirection == LimitSwitchDirection.CCW;

			m_outSrcNegLim.ValueBool = InputADirection == LimitSwitchDirection.CW ||
				InputBDirection == LimitSwitchDirection.CW;
		}

		/// <summary>
		/// Commits only shadows; InputAEnabled and InputBEnabled are not committed here.
		/// </summary>
		private void SaveChanges()
		{
			m_featPosLimA.CommitValue();
			m_featPosLimANot.CommitValue();
			m_featNegLimA.CommitValue();
			m_featNegLimANot.CommitValue();
			m_featPosLimB.CommitValue();
			m_featPosLimBNot.CommitValue();
			m_featNegLimB.CommitValue();
			m_featNegLimBNot.CommitValue();

			m_outSrcPosLim.CommitValue();
			m_outSrcNegLim.CommitValue();

			m_limitSwitchMode.CommitValue();
		}

		/// <summary>
		/// Direction is checked before polarity, so each enabled input adds at most one line.
		/// Example: A enabled with direction None and B disabled produces one line for A. Returns
		/// true after showing the box.
		/// </summary>
		private bool CheckForEmptyFields()
		{
			string warning = string.Empty;

			if (InputAEnabled.ValueBool)
			{
				if (InputADirection == LimitSwitchDirection.None)
					warning += string.Format(DIRECTION_WARNING, "A");
				else if (InputAInverted == null)
					warning += string.Format(POLARITY_WARNING, "A");
			}

			if (InputBEnabled.ValueBool)
			{
				if (InputBDirection == LimitSwitchDirection.None)
					warning += string.Format(DIRECTION_WARNING, "B");
				else if (InputBInverted == null)
					warning += string.Format(POLARITY_WARNING, "B");
			}

			// An empty string means no enabled input is missing a setting.
			if (string.IsNullOrWhiteSpace(warning))
				return false; //No Problems Found

			App.ShowMessageBox(new MessageBoxParamGroup(warning,
				"Choose Settings",
				MessageBoxButton.OK,
				MessageBoxImage.Warning,
				MessageBoxResult.OK));

			return true; //Found a problem.
		}

		public IRelayCommand OkClick
		{
			get
			{
				// After disposal the binding gets null instead of a command.
				if (IsDisposed)
					return null;
				else
					return m_okCmd;
			}
		}

		private void OkCommand()
		{
			// Without the required access level, OK skips every write and still closes with a true
			// result.
			if (Enabled)
			{
				// Returning here leaves DialogResult unchanged, so the dialog stays open for
				// correction.
				if (CheckForEmptyFields())
					return;

				if (InputAEnabled.ValueBool)
				{
					LimitSwitchDirection direction = InputADirection;

					// Only one pair is used for each input: the unused pair is cleared, and at
					// most one of the used pair is set (positive for CCW, negative for CW).
					if (InputAInverted == true)
					{
						m_featPosLimA.ValueBool = false;
						m_featNegLimA.ValueBool = false;
						m_featPosLimANot.ValueBool = direction == LimitSwitchDirection.CCW;
						m_featNegLimANot.ValueBool = direction == LimitSwitchDirection.CW;
					}
					else
					{
						m_featPosLimANot.ValueBool = false;
						m_featNegLimANot.ValueBool = false;
						m_featPosLimA.ValueBool = direction == LimitSwitchDirection.CCW;
						m_featNegLimA.ValueBool = direction == LimitSwitchDirection.CW;
					}
				}
				else
				{
					// A disabled input has all four of its feature fields cleared.
					m_featPosLimA.ValueBool = false;
					m_featNegLimA.ValueBool = false;
					m_featPosLimANot.ValueBool = false;
					m_featNegLimANot.ValueBool = false;
				}

				// Same write-back as input A, applied to the B fields.
				if (InputBEnabled.ValueBool)
				{
					LimitSwitchDirection direction = InputBDirection;

					if (InputBInverted == true)
					{
						m_featPosLimB.ValueBool = false;
						m_featNegLimB.ValueBool = false;
						m_featPosLimBNot.ValueBool = direction == LimitSwitchDirection.CCW;
						m_featNegLimBNot.ValueBool = direction == LimitSwitchDirection.CW;
					}
					else
					{
						m_featPosLimBNot.ValueBool = false;
						m_featNegLimBNot.ValueBool = false;
						m_featPosLimB.ValueBool = direction == LimitSwitchDirection.CCW;
						m_featNegLimB.ValueBool = direction == LimitSwitchDirection.CW;
					}
				}
				else
				{
					m_featPosLimB.ValueBool = false;
					m_featNegLimB.ValueBool = false;
					m_featPosLimBNot.ValueBool = false;
					m_featNegLimBNot.ValueBool = false;
				}

				// Sets bit 0 and keeps the other bits; for example, 4 becomes 5 and 5 stays 5.
				m_limitSwitchMode.ValueUInt = m_limitSwitchMode.ValueUInt | 0x1u;

				// Must run after the feature writes and before SaveChanges so the output flags are
				// committed with them.
				UpdateOutSourceRegisters();

				SaveChanges();
			}

			// Reached both after a successful save and when OK is pressed without the required
			// access level.
			DialogResult = true;
		}

		public IRelayCommand CancelClick
		{
			get
			{
				if (IsDisposed)
					return null;
				else
					return m_cancelCmd;
			}
		}

		/// <summary>
		/// Argument 0 is the input letter, 1 is the polarity word and 2 is the direction word.
		/// </summary>
		private const string SummaryTemplate =
			"When Input {0} turns {1} any {2} motion will be stopped. Further {2} motion commands will be rejected while Input {0} remains {1}.";

		private (string, string) SummaryItems(bool inverted,
			LimitSwitchDirection direction)
		{
			string polarity = inverted ? "Off" : "On";
			// Any direction other than CCW is reported as "Clockwise"; callers filter out None
			// first.
			string dir = direction == LimitSwitchDirection.CCW ? "Counterclockwise" : "Clockwise";

			return (polarity, dir);
		}

		/// <summary>
		/// Example: inverted true and direction CCW gives "When Input A turns Off any
		/// Counterclockwise motion will be stopped..."; if the direction is None or the polarity is
		/// null, the summary becomes null.
		/// </summary>
		private void UpdateSummaryA()
		{
			if (InputADirection == LimitSwitchDirection.None || InputAInverted == null)
			{
				SummaryA = null;
			}
			else
			{
				var (polarity, dir) = SummaryItems(InputAInverted.Value, InputADirection);
				SummaryA = string.Format(SummaryTemplate, "A", polarity, dir);
			}
		}

		/// <summary>
		/// Starts as an empty string, but UpdateSummaryA sets it to null rather than empty when the
		/// summary is incomplete.
		/// </summary>
		private string m_summaryA = string.Empty;

		public string SummaryA
		{
			get => m_summaryA;
			set => SetProperty(ref m_summaryA, value);
		}

		/// <summary>
		/// Same rule as UpdateSummaryA, applied to input B.
		/// </summary>
		private void UpdateSummaryB()
		{
			if (InputBDirection == LimitSwitchDirection.None || InputBInverted == null)
			{
				SummaryB = null;
			}
			else
			{
				var (polarity, dir) = SummaryItems(InputBInverted.Value, InputBDirection);
				SummaryB = string.Format(SummaryTemplate, "B", polarity, dir);
			}
		}

		private string m_summaryB = string.Empty;

		public string SummaryB
		{
			get => m_summaryB;
			set => SetProperty(ref m_summaryB, value);
		}

		protected override void Dispose(bool disposing)
		{
			// Guarded so a second call does nothing.
			if (!IsDisposed)
			{
				base.Dispose(disposing);

				if (disposing)
				{
					// Handlers are removed before the fields are disposed, so no handler runs
					// against a disposed shadow.
					m_featPosLimA.ValueChanged.RemoveHandler(OnFeatPosLimAChanged);
					m_featPosLimANot.ValueChanged.RemoveHandler(OnFeatPosLimANotChanged);
					m_featNegLimA.ValueChanged.RemoveHandler(OnFeatNegLimAChanged);
					m_featNegLimANot.ValueChanged.RemoveHandler(OnFeatNegLimANotChanged);
					m_featPosLimB.ValueChanged.RemoveHandler(OnFeatPosLimBChanged);
					m_featPosLimBNot.ValueChanged.RemoveHandler(OnFeatPosLimBNotChanged);
					m_featNegLimB.ValueChanged.RemoveHandler(OnFeatNegLimBChanged);
					m_featNegLimBNot.ValueChanged.RemoveHandler(OnFeatNegLimBNotChanged);

					m_featPosLimA.Dispose();
					m_featPosLimANot.Dispose();
					m_featNegLimA.Dispose();
					m_featNegLimANot.Dispose();

					m_featPosLimB.Dispose();
					m_featPosLimBNot.Dispose();
					m_featNegLimB.Dispose();
					m_featNegLimBNot.Dispose();

					m_outSrcPosLim.Dispose();
					m_outSrcNegLim.Dispose();
					m_limitSwitchMode.Dispose();

					InputAEnabled.Dispose();
					InputBEnabled.Dispose();

					m_okCmd.Dispose();
					m_cancelCmd.Dispose();
				}
			}
		}
	}
}
