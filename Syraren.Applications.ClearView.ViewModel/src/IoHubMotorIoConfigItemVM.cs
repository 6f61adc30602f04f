/*
 * Connects a motor's numeric I/O field to an I/O point on an IP hub node. It makes sure the
 * point's configuration suits the motor function: output configurations when the function is a
 * brake, input configurations otherwise. The constructor builds a table of point view models and
 * subscribes to the two motor fields and to the shared usage manager. It then derives the current
 * selection from the field value. Every selection change, whether from the UI setter or from the
 * field, ends in UpdateIoPoint. That method moves event handlers to the new point, rebuilds
 * Options and raises change notices for the status properties that ConflictsPresent,
 * ConflictsToolTip, ConfigValid and FieldStatus compute on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sFndCLIWrapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Io;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;
using Syraren.Utilities.MvvmToolKit;
using System.Windows;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// This class should allow someone to configure the MSP in the same way that configuring a motor with the other selected IO is done
    /// </summary>
    public class IoHubMotorIoConfigItemVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// This method will be the "origin" for all subsequent conflict detection events, so it needs to be in place early.
        /// The usageManager rebinding does not work the same as other rebindings (it is not a node-specific
        /// usage manager) so you cannot catch the rebinding event. Additionally, because the usageManager is
        /// shared between the tabs and there's no node type conversion that occurs, the conflict detection will
        /// (1) not be refreshed, which can lead to confusion, and (2) persist between tab switches.
        /// </summary>
        /// <param name="sender">the entity raising the event</param>
        /// <param name="args">the I/O point whose conflict status has changed</param>
        private void IoPointConflicts_Changed(object sender, IoPointName args)
        {
            // The point in args is not checked, so any conflict change on the hub makes both
            // conflict properties be read again for the current selection.
            OnPropertyChanged(nameof(ConflictsPresent));
            OnPropertyChanged(nameof(ConflictsToolTip));
        }
        /// <summary>
        /// Indicates whether there is a conflict with the selectedIoPoint and its usage stated by the usageManager
        /// </summary>
        public bool ConflictsPresent
        {
            // True only when the usage manager returns at least one conflict for the selected
            // point; an empty result gives false.
            get => m_usageManager.GetPointConflicts(SelectedIoPoint).Any();
        }
        /// <summary>
        /// If a conflict exists with sleectedIoPoint, a string indicating those conflicts and their sources is returned for the UI
        /// </summary>
        public string ConflictsToolTip
        {
            // A null string from the usage manager is replaced by the fallback text, so the
            // tooltip is never null.
            get => m_usageManager.GetPointConflictString(SelectedIoPoint) ?? "No issues present";
        }

        private void MotorConfigIoPoint_ValueChanged(object sender, EventArgs args)
        {
            // The field changed from outside this item, so the backing field is set directly. This
            // skips the setter's dialogs and config writes, and it avoids writing the value back
            // to the field.
            m_selectedIoPoint = GetIoPointNameFromIoPointVal();
            UpdateIoPoint();
        }
        /// <summary>
        /// False when nothing is selected, because Options is then the "N/A" set and is recognised
        /// by reference. Also false when the point's current config is not one of the offered
        /// options; for example, a brake point still set to SwitchOrNpn is not a key of the output
        /// options.
        /// </summary>
        public bool ConfigValid => !ReferenceEquals(Options, m_invalidConfigOptions) && Options.ContainsKey(IoPoint.Config);

        public IFieldVM MotorConfigIoPoint { get; }
        public IFieldVM MotorConfigPolarity { get; }

        /// <summary>
        /// The field value stored for "no point". Because 15 is above the IO_0..IO_12 offset span,
        /// GetIoPointNameFromIoPointVal maps it back to None.
        /// </summary>
        private const uint IoNoneValue = 15;

        //do not want SelectedIoPoint to be settable upon construction,
        //because we need to know which motor we're dealing with before
        //anything about the ioPoints become known
        private IoPointName m_selectedIoPoint = IoPointName.Unknown;
        /// <summary>
        /// Display text for every point; the constructor filters it down to the points that exist
        /// in m_ioPoints.
        /// </summary>
        private readonly IReadOnlyDictionary<IoPointName, string> m_ioPointNames = new Dictionary<IoPointName, string>
        {
            {IoPointName.Unknown, "None" },
            {IoPointName.Io0, "I/O 0" },
            {IoPointName.Io1, "I/O 1" },
            {IoPointName.Io2, "I/O 2" },
            {IoPointName.Io3, "I/O 3" },
            {IoPointName.Io4, "I/O 4" },
            {IoPointName.Io5, "I/O 5" },
            {IoPointName.Io6, "I/O 6" },
            {IoPointName.Io7, "I/O 7" },
            {IoPointName.Io8, "I/O 8" },
            {IoPointName.Io9, "I/O 9" },
            {IoPointName.Io10, "I/O 10" },
            {IoPointName.Io11, "I/O 11" },
            {IoPointName.Io12, "I/O 12" },
        };
        /// <summary>
        /// Holds only the names that have an entry in m_ioPoints, so a brake item never lists
        /// IO_12.
        /// </summary>
        public IReadOnlyDictionary<IoPointName, string> IoPointNames { get; }
        /// <summary>
        /// Used as a sentinel when nothing is selected; ConfigValid compares against this exact
        /// instance.
        /// </summary>
        private readonly IReadOnlyDictionary<IoPointConfig, string> m_invalidConfigOptions = new Dictionary<IoPointConfig, string>
        {
            {IoPointConfig.Unknown, "N/A" }
        };
        /// <summary>
        /// Configurations accepted for a non-brake point; both match the target pair set in the
        /// constructor.
        /// </summary>
        private readonly IReadOnlyDictionary<IoPointConfig, string> m_digInOptions = new Dictionary<IoPointConfig, string>
        {
            {IoPointConfig.NpnDigitalIn, "Switch or NPN" },
            {IoPointConfig.PnpDigitalIn, "PNP" },
        };
        /// <summary>
        /// Configurations accepted for a brake point; both match the target pair set in the
        /// constructor.
        /// </summary>
        private readonly IReadOnlyDictionary<IoPointConfig, string> m_digOutOptions = new Dictionary<IoPointConfig, string>
        {
            {IoPointConfig.PushPullDigitalOut, "24V Push-Pull" },
            {IoPointConfig.OpenDigitalOut, "3.3/5V Open-Collector" }
        };

        /// <summary>
        /// Returns a description for each polarity choice
        /// </summary>
        public IReadOnlyDictionary<bool,string> PolarityDictionary { get; } = new Dictionary<bool, string>
        {
            {true,"Turns Off"},
            {false,"Turns On"},
        };

        /// <summary>
        /// Always has a None entry. Points the node could not supply are still present, but as
        /// EmptyIoPointVM.
        /// </summary>
        private readonly IReadOnlyDictionary<IoPointName, IIoPointVM> m_ioPoints;
        private readonly string m_selectedFieldName;
        private readonly IoHubUsageManager m_usageManager;
        private readonly bool m_isBrake;
        /// <summary>
        /// Only this config is ever written to a point. m_targetConfigAlt is accepted if a point
        /// already has it, but it is never applied.
        /// </summary>
        private readonly IoPointConfig m_targetConfig;
        private readonly IoPointConfig m_targetConfigAlt;
        private bool m_disposed = false;
        internal IoHubMotorIoConfigItemVM(IIpHubNode node, IFieldVM selectedIoPoint, IFieldVM selectedIoPointPolarity, IoHubUsageManager usageManager, bool isBrake = false)
        {
            // Fails at construction, before any subscriptions, so a node without IoControl never
            // leaves dangling handlers.
            if (node.IoControl == null) throw new ArgumentException("Problem getting node's IoControl", nameof(node));
            var ioPoints = new Dictionary<IoPointName, IIoPointVM>
            {
                {IoPointName.Unknown, new EmptyIoPointVM() }
            };
            // The loop walks the point names as consecutive integers; brake items stop at IO_11,
            // all others include IO_12.
            for (var ioPointNameAsInt = (int)IoPointName.Io0; ioPointNameAsInt <= (isBrake ? (int)IoPointName.Io11 : (int)IoPointName.Io12); ioPointNameAsInt++)
            {
                var ioPointName = (IoPointName)ioPointNameAsInt;
                // When the node has no such point, the name stays selectable but is backed by an
                // empty view model, which UpdateIoPoint and FieldStatus treat as unusable.
                var vm = node.IoControl.TryGetIoPoint(ioPointName, out IIoPoint ioPoint) ? (IIoPointVM)new IoPointVM(ioPoint) : new EmptyIoPointVM();
                ioPoints.Add(ioPointName, vm);
            }
            m_ioPoints = ioPoints;
            MotorConfigIoPoint = selectedIoPoint;

            //as long as the selectableFields are updated in the conversions, we can assume the validity of these values
            MotorConfigIoPoint.ValueChanged.AddHandler(MotorConfigIoPoint_ValueChanged);
            MotorConfigPolarity = selectedIoPointPolarity;
            MotorConfigPolarity.ValueChanged.AddHandler(FieldStatus_ValueChanged);

            // Filtered so the UI cannot offer a name that has no entry in m_ioPoints.
            IoPointNames = new Dictionary<IoPointName, string>(m_ioPointNames.Where(point => m_ioPoints.ContainsKey(point.Key)));
            // The field label is used in the overwrite dialog text.
            m_selectedFieldName = MotorConfigIoPoint.Label;
            m_usageManager = usageManager;
            m_usageManager.IoPointConflictsChanged.AddHandler(IoPointConflicts_Changed);
            m_isBrake = isBrake;
            m_targetConfig = m_isBrake ? IoPointConfig.PushPullDigitalOut : IoPointConfig.NpnDigitalIn;
            m_targetConfigAlt = m_isBrake ? IoPointConfig.OpenDigitalOut : IoPointConfig.PnpDigitalIn;

            // Placeholders are needed because UpdateIoPoint removes handlers from IoPoint before
            // replacing it, and ConfigValid reads Options.
            IoPoint = new EmptyIoPointVM();
            Options = m_invalidConfigOptions;

            // Set without the setter, so construction never opens dialogs or changes a point's
            // config.
            m_selectedIoPoint = GetIoPointNameFromIoPointVal();

            //this will call OnPropertyChanged for the status items tied to the UI
            UpdateIoPoint();
        }
        private IoPointName GetIoPointNameFromIoPointVal()
        {
            // Values above the IO_12 - IO_0 span map to None: 15 gives None and 3 gives IO_0 + 3.
            // A brake item whose field holds 12 gets IO_12, which UpdateIoPoint then turns into
            // None because the brake table lacks it.
            return MotorConfigIoPoint.ValueUInt > (uint)(IoPointName.Io12 - IoPointName.Io0)
                ? IoPointName.Unknown
                : IoPointName.Io0 + (int)MotorConfigIoPoint.ValueUInt;
        }
        /// <summary>
        /// Limits rebinding to IP hub nodes.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>() { cliNodeIds.NODEID_IP_HUB };
        public IoPointName SelectedIoPoint
        {
            get => m_selectedIoPoint;
            set
            {
                // An unknown name or the same name is rejected. The change notice makes the bound
                // control show the current selection again.
                if (!IoPointNames.ContainsKey(value) || value == SelectedIoPoint)
                {
                    OnPropertyChanged(nameof(SelectedIoPoint));
                    return;
                }

                // Choosing None clears the motor field with IoNoneValue and needs no config check.
                if (value == IoPointName.Unknown || !m_ioPoints.TryGetValue(value, out var selectedIoPoint))
                {
                    m_selectedIoPoint = IoPointName.Unknown;
                    MotorConfigIoPoint.ValueUInt = IoNoneValue;
                    UpdateIoPoint();
                    return;
                }

                // A point already in either accepted config is taken as it is, and its offset from
                // IO_0 is stored in the field; for example, IO_4 stores 4.
                if (selectedIoPoint.Config == m_targetConfig || selectedIoPoint.Config == m_targetConfigAlt)
                {
                    m_selectedIoPoint = value;
                    MotorConfigIoPoint.ValueUInt = (uint)m_selectedIoPoint - (uint)IoPointName.Io0;
                    UpdateIoPoint();
                    return;
                }

                // Otherwise the point must be writable, and the user must accept both the
                // overwrite prompt and the conflict prompt before m_targetConfig is written.
                if (selectedIoPoint.ConfigWriteAccess && TryUpdateIoPointConfig(selectedIoPoint, m_targetConfig))
                {
                    m_selectedIoPoint = value;
                    MotorConfigIoPoint.ValueUInt = (uint)m_selectedIoPoint - (uint)IoPointName.Io0;
                    UpdateIoPoint();
                    return;
                }

                // The user declined or the point is read-only. The selection is kept, and the
                // notice returns the UI to it.
                OnPropertyChanged(nameof(SelectedIoPoint));
            }
        }
        private void UpdateIoPoint()
        {
            //getting rid of the old event handlers
            IoPoint.ConfigChanged.RemoveHandler(IoPointConfig_ValueChanged);
            // Handlers come off the old point before the swap, so an unselected point cannot keep
            // raising FieldStatus or ConfigValid updates.
            IoPoint.ValueChanged.RemoveHandler(FieldStatus_ValueChanged);
            // A name with no table entry falls back to None and an empty point, which keeps
            // IoPoint and SelectedIoPoint consistent.
            if (m_ioPoints.TryGetValue(SelectedIoPoint, out var newIoPoint))
            {
                IoPoint = newIoPoint;
            }
            else
            {
                m_selectedIoPoint = IoPointName.Unknown;
                IoPoint = new EmptyIoPointVM();
            }
            //adding new event handlers to the current ioPoint
            IoPoint.ConfigChanged.AddHandler(IoPointConfig_ValueChanged);
            IoPoint.ValueChanged.AddHandler(FieldStatus_ValueChanged);

            // Options is rebuilt before the notices so that ConfigValid and FieldStatus are
            // computed from the new option set.
            UpdateOptionsList();

            OnPropertyChanged(nameof(IoPoint));
            OnPropertyChanged(nameof(SelectedIoPoint));
            OnPropertyChanged(nameof(ConflictsPresent));
            OnPropertyChanged(nameof(ConflictsToolTip));
            //all the status properties will be tied to the UI, so they also need to be updated
            OnPropertyChanged(nameof(FieldStatus));
            OnPropertyChanged(nameof(ConfigValid));
        }

        private bool TryUpdateIoPointConfig(IIoPointVM ioPoint, IoPointConfig targetConfig)
        {
            // Short-circuit order: the conflict prompt appears only after the overwrite prompt is
            // accepted, and the config is written only if both return true.
            if (!ConfirmOverwrite(ioPoint, targetConfig) || !ConfirmConflictCheck(ioPoint.Name, targetConfig))
                return false;

            ioPoint.Config = targetConfig;
            return true;
        }

        private bool ConfirmOverwrite(IIoPointVM ioPoint, IoPointConfig targetConfig)
        {
            // Cancel is the default result, so dismissing the dialog counts as refusal.
            var okResult = MainWindowVM.ShowMessageBox(new MessageBoxParamGroup(
                $"{ioPoint.Name} is currently configured as {ioPoint.Config}.\n" +
                $"Setting this I/O Point as your {m_selectedFieldName} " +
                $"will reconfigure it to be configured as {targetConfig}." +
                $"\n\nClick OK to continue.",
                $"Overwrite {ioPoint.Name} Conflict",
                MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel));

            return okResult == MessageBoxResult.OK;
        }

        private bool ConfirmConflictCheck(IoPointName ioPoint, IoPointConfig targetConfig)
        {
            // Collects every usage of the point that the target config would conflict with.
            // canRemove stays true only if every conflicting field is writable.
            var usagesConflict = new List<IoPointUsage>();
            var conflictString = "";
            var canRemove = true;
            foreach (var usage in m_usageManager.GetPointUsages(ioPoint))
            {
                if (m_usageManager.CheckForConflicts(targetConfig, usage, ioPoint).ConfigConflict)
                {
                    usagesConflict.Add(usage);
                    var key = usage.Field.Key;
                    conflictString += $"\n - Motor {(int)usage.Motor}'s {key}";

                    canRemove &= usage.Field.WriteAccess;
                }
            }

            // With no conflicts, no dialog is shown and the change proceeds.
            if (!usagesConflict.Any()) return true;

            // When all conflicting fields are writable, the user is offered removal. Otherwise the
            // user is only warned that the conflicts will remain.
            var result = canRemove ? MainWindowVM.ShowMessageBox(new MessageBoxParamGroup(
                $"Configuration {targetConfig} is incompatible with the following uses of {ioPoint}" +
                conflictString +
                "\n\nWould you like to remove these uses?",
                $"Remove {ioPoint} Conflicts?",
                MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel)) :
                MainWindowVM.ShowMessageBox(new MessageBoxParamGroup(
                $"Configuration {targetConfig} will cause conflicts with the following " +
                $"uses of {ioPoint}" +
                conflictString +
                "\n\nClick OK to continue.",
                $"{ioPoint} Conflicts",
                MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel));

            if (result == MessageBoxResult.OK && canRemove)
            {
                foreach (var toRemove in usagesConflict)
                {
                    // Writing IoNoneValue makes each conflicting field resolve to no point, which
                    // frees this point.
                    toRemove.Field.ValueSetRequest(IoNoneValue);
                }
            }
            // OK means proceed in both dialogs. In the warning case the conflicts remain, and the
            // config is still written.
            return result != MessageBoxResult.Cancel;
        }

        public IIoPointVM IoPoint { get; private set; }

        private void UpdateOptionsList()
        {
            // With no point selected, only the "N/A" set is offered, which makes ConfigValid
            // false.
            if (SelectedIoPoint == IoPointName.Unknown)
                Options = m_invalidConfigOptions;
            else
                Options = m_isBrake ? m_digOutOptions : m_digInOptions;

            OnPropertyChanged(nameof(Options));
        }
        private void IoPointConfig_ValueChanged(object sender, ValueChangedEventArgs<IoPointConfig> args)
        {
            // A config change on the selected point, made here or elsewhere, can make ConfigValid
            // change, so both dependent properties are raised.
            UpdateOptionsList();

            OnPropertyChanged(nameof(ConfigValid));
            OnPropertyChanged(nameof(FieldStatus));
        }

        public IReadOnlyDictionary<IoPointConfig, string> Options { get; private set; }

        /// <summary>
        /// Parsed as ((polarity == m_isBrake) == OnOffValue). For a brake, polarity true needs
        /// OnOffValue true; for a non-brake, polarity false needs OnOffValue true. When the
        /// polarity differs from m_isBrake, OnOffValue must be false. An empty point or an invalid
        /// config always gives false.
        /// </summary>
        public bool FieldStatus => !(IoPoint is EmptyIoPointVM) && MotorConfigPolarity.ValueBool == m_isBrake == IoPoint.OnOffValue && ConfigValid;
        private void FieldStatus_ValueChanged(object sender, EventArgs args) => OnPropertyChanged(nameof(FieldStatus));

        #region Service

        /// <summary>
        /// Runs once because of m_disposed. It unsubscribes from the fields, the usage manager and
        /// the current point, then disposes both fields passed to the constructor, so this item
        /// owns them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    MotorConfigIoPoint.ValueChanged.RemoveHandler(MotorConfigIoPoint_ValueChanged);
                    MotorConfigPolarity.ValueChanged.RemoveHandler(FieldStatus_ValueChanged);
                    m_usageManager.IoPointConflictsChanged.RemoveHandler(IoPointConflicts_Changed);
                    IoPoint.ValueChanged.RemoveHandler(FieldStatus_ValueChanged);
                    IoPoint.ConfigChanged.RemoveHandler(IoPointConfig_ValueChanged);
                    MotorConfigIoPoint.Dispose();
                    MotorConfigPolarity.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // There is no finalizer work beyond Dispose(true), so finalization is suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
