/*
 * Presents one I/O hub node as bindable state for a configuration screen: thirteen I/O points,
 * four motors, their status fields, and which points are used, in conflict or used by the chosen
 * motor. An IoHubUsageManager owns the usage and conflict data and raises per-point and per-motor
 * events, which are turned here into property-change notifications by looking up each property's
 * name in string dictionaries. The current point, current motor and the motor and encoder
 * selection flags decide which child view model gets the selection and whether a conflict message
 * box appears. The per-point highlight state is cached in a dictionary and recomputed whenever
 * usages, motor configuration or the selection change. Dispose detaches every handler added in the
 * constructor and disposes the owned field and child view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Io;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class IpHubControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Parameterless form for the view, taking the active node of the network tree and the
        /// shared factory instances.
        /// </summary>
        public IpHubControlVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance,
            FieldVMFactory.Instance)
        {
        }
        /// <summary>
        /// A new single-entry list is built on every read.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>() { cliNodeIds.NODEID_IP_HUB };

        /// <summary>
        /// The "MotorsAvail" field of the OptionRegister bit-field parameter; stays unset when
        /// that parameter or field is missing, and AllMotors is then false.
        /// </summary>
        private readonly IParamField? m_motorsAvail;
        /// <summary>
        /// Owned by this object: created in the constructor, shared with IoConfigVM, and disposed
        /// in Dispose.
        /// </summary>
        private readonly IoHubUsageManager m_usageManager;
        private readonly IFieldVMFactory m_fieldViewModelFactory;
        private readonly INode m_node;

        #region Num Vars
        private IoPointName m_currentIoPointName;
        private MotorNum m_currentMtrNum;
        /// <summary>
        /// Selection flags: the I/O panel reacts only when both are false, the motor panel only
        /// when a motor is selected and the encoder is not.
        /// </summary>
        private bool m_encSelected;
        private bool m_mtrSelected;
        /// <summary>
        /// One slot per motor, indexed 0 to 3 by motor number; a slot stays null when the node has
        /// no matching field, and VelOnly then returns false for that motor.
        /// </summary>
        private readonly IList<IFieldVM?> m_velocityModeList = new List<IFieldVM?>() { null, null, null, null };
        private readonly IList<IFieldVM?> m_motorConnectedList = new List<IFieldVM?>() { null, null, null, null };
        #endregion Num Vars

        #region Access Level
        private readonly INodeAccessLevel m_accessLevel;
        #endregion Access Level

        #region Async Dictionaries
        /// <summary>
        /// Map each point or motor to the exact name of its bindable property; the strings must
        /// match those property names, or the raised change notifications reach no binding.
        /// </summary>
        private readonly Dictionary<IoPointName, string> m_ioPointUsedNames;
        private readonly Dictionary<IoPointName, string> m_ioPointErrorNames;
        private readonly Dictionary<MotorNum, string> m_motorConflictNames;
        private readonly Dictionary<IoPointName, string> m_ioPointActiveUsageNames;
        #endregion Async Dictionaries

        /// <summary>
        /// Cached highlight per point, all false at start; SetIoPointActiveUsage compares against
        /// it so a notification is raised only on a real change.
        /// </summary>
        private readonly Dictionary<IoPointName, bool> m_ioPointActiveUsages = new Dictionary<IoPointName, bool>();

        private bool m_disposed;

        public IpHubControlVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            // Any node that is not an I/O hub is refused before any handler is attached.
            if (node is not IIpHubNode ipHub)
            {
                throw new QuietLogException(
                    "Node must be an IIpHubNode to create IpHubControlVM.");
            }

            m_fieldViewModelFactory = fieldViewModelFactory;
            m_node = node;

            m_accessLevel = node.NodeAccessLevel;
            // Detached again in Dispose; without that the node's access-level object would keep
            // this view model alive.
            m_accessLevel.AccessLevelChanged.AddHandler(Update_ShowAccessWarning);

            #region Set Num Vars
            m_currentIoPointName = IoPointName.Io0;
            m_currentMtrNum = MotorNum.Motor0;

            m_encSelected = false;
            m_mtrSelected = false;
            #endregion Set Num Vars

            #region Setup motorsAvail property
            if (node.TryGetBitFieldParam(ParameterKeys.OptionRegister, out IBitFieldParam motorsAvailParam))
            {
                motorsAvailParam.TryGetField("MotorsAvail", out m_motorsAvail);
            }
            m_motorsAvail?.ValueChanged.AddHandler(MotorsAvail_ValueChanged);
            #endregion Setup motorsAvail property

            #region Setup restrictedIo property
            // True only when the parameter exists, has a "RestrictedIO" field and that field reads
            // 1; it is read once here and never refreshed.
            RestrictedIo = motorsAvailParam != null && motorsAvailParam.TryGetField("RestrictedIO", out var restrictedIo) &&
                           restrictedIo.Value == 1;

            #endregion Setup restrictedIo property

            #region Setup Status Fields
            M0Status = fieldViewModelFactory.Create(ipHub, ParameterKeys.StatusRegister, "Mtr0Status");
            M1Status = fieldViewModelFactory.Create(ipHub, ParameterKeys.StatusRegister, "Mtr1Status");
            M2Status = fieldViewModelFactory.Create(ipHub, ParameterKeys.StatusRegister, "Mtr2Status");
            M3Status = fieldViewModelFactory.Create(ipHub, ParameterKeys.StatusRegister, "Mtr3Status");
            #endregion Setup Status Fields

            #region Setup VelocityMode
            // Each motor's parameter key is the PK_IPHUB_M0STATUSWORD key offset by the motor
            // index, so motor 2 reads PK_IPHUB_M0STATUSWORD + 2.
            for (int i = 0; i < 4; ++i)
            {
                m_velocityModeList[i] = fieldViewModelFactory.TryCreate(m_node, ParameterKeys.PK_IPHUB_M0STATUSWORD + i,
                    "MotorModelType").Item2;

                m_motorConnectedList[i] = fieldViewModelFactory.TryCreate(m_node, ParameterKeys.PK_IPHUB_M0STATUSWORD + i,
                    "MotorConnected").Item2;

                // Both the model-type and the connected field feed the same handler, since either
                // one changes what VelOnly returns.
                if (m_velocityModeList[i] != null)
                    m_velocityModeList[i]!.ValueChanged.AddHandler(VelocityMode_ConfigChanged);
                if (m_motorConnectedList[i] != null)
                    m_motorConnectedList[i]!.ValueChanged.AddHandler(VelocityMode_ConfigChanged);
            }
            #endregion Setup VelocityMode

            ExceptionsViewModel = IoHubExceptionManager.GetExceptionsVM(ipHub);
            // Checked before the usage manager and the I/O points are built, because both read
            // from IoControl.
            if (ipHub.IoControl == null)
            {
                throw new ArgumentException("Problem getting node's IoControl in IpHubControlVM", nameof(node));
            }

            m_usageManager = new IoHubUsageManager(ipHub);
            m_usageManager.IoPointUsagesChanged.AddHandler(IoPointUsages_Changed);
            m_usageManager.IoPointConflictsChanged.AddHandler(IoPointConflicts_Changed);
            m_usageManager.MotorConflictsChanged.AddHandler(MotorConflicts_Changed);

            #region Initialize IoPoints
            // A point the hub does not report gets an EmptyIoPointVM, so bindings always have an
            // object, and IoNFound stays false, which also makes IoNError true.
            Io0Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io0, out var ioPoint0);
            Io0 = Io0Found
                ? new IoPointVM(ioPoint0)
                : new EmptyIoPointVM();

            Io1Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io1, out var ioPoint1);
            Io1 = Io1Found
                ? new IoPointVM(ioPoint1)
                : new EmptyIoPointVM();

            Io2Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io2, out var ioPoint2);
            Io2 = Io2Found
                ? new IoPointVM(ioPoint2)
                : new EmptyIoPointVM();

            Io3Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io3, out var ioPoint3);
            Io3 = Io3Found
                ? new IoPointVM(ioPoint3)
                : new EmptyIoPointVM();

            Io4Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io4, out var ioPoint4);
            Io4 = Io4Found
                ? new IoPointVM(ioPoint4)
                : new EmptyIoPointVM();

            Io5Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io5, out var ioPoint5);
            Io5 = Io5Found
                ? new IoPointVM(ioPoint5)
                : new EmptyIoPointVM();

            Io6Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io6, out var ioPoint6);
            Io6 = Io6Found
                ? new IoPointVM(ioPoint6)
                : new EmptyIoPointVM();

            Io7Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io7, out var ioPoint7);
            Io7 = Io7Found
                ? new IoPointVM(ioPoint7)
                : new EmptyIoPointVM();

            Io8Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io8, out var ioPoint8);
            Io8 = Io8Found
                ? new IoPointVM(ioPoint8)
                : new EmptyIoPointVM();

            Io9Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io9, out var ioPoint9);
            Io9 = Io9Found
                ? new IoPointVM(ioPoint9)
                : new EmptyIoPointVM();

            Io10Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io10, out var ioPoint10);
            Io10 = Io10Found
                ? new IoPointVM(ioPoint10)
                : new EmptyIoPointVM();

            Io11Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io11, out var ioPoint11);
            Io11 = Io11Found
                ? new IoPointVM(ioPoint11)
                : new EmptyIoPointVM();

            Io12Found = ipHub.IoControl.TryGetIoPoint(IoPointName.Io12, out var ioPoint12);
            Io12 = Io12Found
                ? new IoPointVM(ioPoint12)
                : new EmptyIoPointVM();

            m_ioPointUsedNames = new Dictionary<IoPointName, string>()
            {
                { IoPointName.Io0, "Io0Used" },
                { IoPointName.Io1, "Io1Used" },
                { IoPointName.Io2, "Io2Used" },
                { IoPointName.Io3, "Io3Used" },
                { IoPointName.Io4, "Io4Used" },
                { IoPointName.Io5, "Io5Used" },
                { IoPointName.Io6, "Io6Used" },
                { IoPointName.Io7, "Io7Used" },
                { IoPointName.Io8, "Io8Used" },
                { IoPointName.Io9, "Io9Used" },
                { IoPointName.Io10, "Io10Used" },
                { IoPointName.Io11, "Io11Used" },
                { IoPointName.Io12, "Io12Used" }
            };

            m_ioPointErrorNames = new Dictionary<IoPointName, string>()
            {
                { IoPointName.Io0, "Io0Error" },
                { IoPointName.Io1, "Io1Error" },
                { IoPointName.Io2, "Io2Error" },
                { IoPointName.Io3, "Io3Error" },
                { IoPointName.Io4, "Io4Error" },
                { IoPointName.Io5, "Io5Error" },
                { IoPointName.Io6, "Io6Error" },
                { IoPointName.Io7, "Io7Error" },
                { IoPointName.Io8, "Io8Error" },
                { IoPointName.Io9, "Io9Error" },
                { IoPointName.Io10, "Io10Error" },
                { IoPointName.Io11, "Io11Error" },
                { IoPointName.Io12, "Io12Error" }
            };

            m_motorConflictNames = new Dictionary<MotorNum, string>()
            {
                { MotorNum.Motor0, "M0Conflict" },
                { MotorNum.Motor1, "M1Conflict" },
                { MotorNum.Motor2, "M2Conflict" },
                { MotorNum.Motor3, "M3Conflict" }
            };

            m_ioPointActiveUsageNames = new Dictionary<IoPointName, string>()
            {
                { IoPointName.Io0, "Io0ActiveUsage" },
                { IoPointName.Io1, "Io1ActiveUsage" },
                { IoPointName.Io2, "Io2ActiveUsage" },
                { IoPointName.Io3, "Io3ActiveUsage" },
                { IoPointName.Io4, "Io4ActiveUsage" },
                { IoPointName.Io5, "Io5ActiveUsage" },
                { IoPointName.Io6, "Io6ActiveUsage" },
                { IoPointName.Io7, "Io7ActiveUsage" },
                { IoPointName.Io8, "Io8ActiveUsage" },
                { IoPointName.Io9, "Io9ActiveUsage" },
                { IoPointName.Io10, "Io10ActiveUsage" },
                { IoPointName.Io11, "Io11ActiveUsage" },
                { IoPointName.Io12, "Io12ActiveUsage" }
            };

            // Steps through the enum from Io0 to Io12 with ++, which relies on those members being
            // consecutive.
            for (var ioPoint = IoPointName.Io0; ioPoint <= IoPointName.Io12; ioPoint++)
            {
                m_ioPointActiveUsages.Add(ioPoint, false);
            }

            #endregion Initialize IOPoints

            // Initialize subcomponents
            EncConfigVM = new IpHubEncConfigControlVM(ipHub);
            // Must be created before UpdateIoPointNum runs below, because that method calls
            // IoConfigVM.SelectPoint.
            IoConfigVM = new IpHubIoConfigControlVM(m_usageManager, m_node);
            MotorConfigSummaryVM = new IpHubMotorConfigSummaryControlVM(m_node);

            if (m_usageManager.GetPointConflicts(IoPointName.Io0).Any())
            {
                // With this value the initial UpdateIoPointNum falls to the default case and
                // selects no point; when the view later sets Io0, the setter sees a change and
                // reruns the selection and the conflict check.
                m_currentIoPointName = unchecked((IoPointName)(-1)); // guarantee value changes
            }

            if (m_usageManager.GetMotorConflicts(MotorNum.Motor0).Any())
            {
                // The initial UpdateMotorNum does nothing because no motor is selected yet; the
                // sentinel only makes a later assignment of Motor0 count as a change in the
                // setter.
                m_currentMtrNum = MotorNum.Unknown; // guarantee value changes
            }

            GoToIoPointUsageCommand = new RelayCommandWrapper<IIoPointVM>(GoToIoPointUsage);

            // Applies the starting selection and access warning once, since no setter or handler
            // has fired yet.
            UpdateIoPointNum();
            UpdateMotorNum();
            Update_ShowAccessWarning(this, EventArgs.Empty);
        }

        #region HubAccessWarning
        public bool ShowAccessWarning { get; private set; }

        /// <summary>
        /// Also used as the AccessLevelChanged handler; the constructor calls it directly to set
        /// the first value.
        /// </summary>
        private void Update_ShowAccessWarning(object? sender, EventArgs args)
        {
            // Set for the Service level and any level ranked above it.
            ShowAccessWarning = m_accessLevel.Current >= cliNodeAccessLevel.FULL;
            OnPropertyChanged(nameof(ShowAccessWarning));
        }

        #endregion

        /// <summary>
        /// True only when the field exists and its value equals 3.
        /// </summary>
        public bool AllMotors => m_motorsAvail?.Value == 3;

        private void MotorsAvail_ValueChanged(object? sender, EventArgs args)
        {
            OnPropertyChanged(nameof(AllMotors));
        }

        public CurrentMotorExceptionsVM ExceptionsViewModel { get; }

        #region Handler Methods

        /// <summary>
        /// Each handler turns the manager's point or motor argument into the matching property
        /// name, so the view re-reads only that one property.
        /// </summary>
        private void MotorConflicts_Changed(object? sender, MotorNum args)
        {
            OnPropertyChanged(m_motorConflictNames[args]);
        }

        private void IoPointConflicts_Changed(object? sender, IoPointName args)
        {
            OnPropertyChanged(m_ioPointErrorNames[args]);
        }

        /// <summary>
        /// A usage change can add or remove the current motor's claim on the point, so the
        /// highlights are recomputed before the usage flag is raised.
        /// </summary>
        private void IoPointUsages_Changed(object? sender, IoPointName args)
        {
            UpdateAllIoPointActiveUsages();
            OnPropertyChanged(m_ioPointUsedNames[args]);
        }
        /// <summary>
        /// A motor's velocity mode or connection changes which usages count for that motor, so
        /// every point's usage flag is raised and all highlights are rebuilt.
        /// </summary>
        private void VelocityMode_ConfigChanged(object? sender, EventArgs args)
        {
            // Walks the keys of the active-usage map but indexes the used-name map; both maps must
            // keep the same thirteen keys or the indexer throws.
            foreach (var ioPoint in m_ioPointActiveUsageNames.Keys)
            {
                OnPropertyChanged(m_ioPointUsedNames[ioPoint]);
            }

            UpdateAllIoPointActiveUsages();
        }
        #endregion Handler Methods

        #region IOPoints Binding Variables

        public bool RestrictedIo { get; }

        public IIoPointVM Io0 { get; }
        public IIoPointVM Io1 { get; }
        public IIoPointVM Io2 { get; }
        public IIoPointVM Io3 { get; }
        public IIoPointVM Io4 { get; }
        public IIoPointVM Io5 { get; }
        public IIoPointVM Io6 { get; }
        public IIoPointVM Io7 { get; }
        public IIoPointVM Io8 { get; }
        public IIoPointVM Io9 { get; }
        public IIoPointVM Io10 { get; }
        public IIoPointVM Io11 { get; }
        public IIoPointVM Io12 { get; }

        public bool Io0Found { get; }
        public bool Io1Found { get; }
        public bool Io2Found { get; }
        public bool Io3Found { get; }
        public bool Io4Found { get; }
        public bool Io5Found { get; }
        public bool Io6Found { get; }
        public bool Io7Found { get; }
        public bool Io8Found { get; }
        public bool Io9Found { get; }
        public bool Io10Found { get; }
        public bool Io11Found { get; }
        public bool Io12Found { get; }

        /// <summary>
        /// Computed on every read from the manager; IoPointUsages_Changed and
        /// VelocityMode_ConfigChanged raise the change notifications for them.
        /// </summary>
        public bool Io0Used => m_usageManager.AreTherePointUsages(IoPointName.Io0);
        public bool Io1Used => m_usageManager.AreTherePointUsages(IoPointName.Io1);
        public bool Io2Used => m_usageManager.AreTherePointUsages(IoPointName.Io2);
        public bool Io3Used => m_usageManager.AreTherePointUsages(IoPointName.Io3);
        public bool Io4Used => m_usageManager.AreTherePointUsages(IoPointName.Io4);
        public bool Io5Used => m_usageManager.AreTherePointUsages(IoPointName.Io5);
        public bool Io6Used => m_usageManager.AreTherePointUsages(IoPointName.Io6);
        public bool Io7Used => m_usageManager.AreTherePointUsages(IoPointName.Io7);
        public bool Io8Used => m_usageManager.AreTherePointUsages(IoPointName.Io8);
        public bool Io9Used => m_usageManager.AreTherePointUsages(IoPointName.Io9);
        public bool Io10Used => m_usageManager.AreTherePointUsages(IoPointName.Io10);
        public bool Io11Used => m_usageManager.AreTherePointUsages(IoPointName.Io11);
        public bool Io12Used => m_usageManager.AreTherePointUsages(IoPointName.Io12);

        /// <summary>
        /// Served from the cached highlight map, which SetIoPointActiveUsage updates and notifies.
        /// </summary>
        public bool Io0ActiveUsage => m_ioPointActiveUsages[IoPointName.Io0];
        public bool Io1ActiveUsage => m_ioPointActiveUsages[IoPointName.Io1];
        public bool Io2ActiveUsage => m_ioPointActiveUsages[IoPointName.Io2];
        public bool Io3ActiveUsage => m_ioPointActiveUsages[IoPointName.Io3];
        public bool Io4ActiveUsage => m_ioPointActiveUsages[IoPointName.Io4];
        public bool Io5ActiveUsage => m_ioPointActiveUsages[IoPointName.Io5];
        public bool Io6ActiveUsage => m_ioPointActiveUsages[IoPointName.Io6];
        public bool Io7ActiveUsage => m_ioPointActiveUsages[IoPointName.Io7];
        public bool Io8ActiveUsage => m_ioPointActiveUsages[IoPointName.Io8];
        public bool Io9ActiveUsage => m_ioPointActiveUsages[IoPointName.Io9];
        public bool Io10ActiveUsage => m_ioPointActiveUsages[IoPointName.Io10];
        public bool Io11ActiveUsage => m_ioPointActiveUsages[IoPointName.Io11];
        public bool Io12ActiveUsage => m_ioPointActiveUsages[IoPointName.Io12];

        /// <summary>
        /// A point counts as an error when the manager reports any conflict for it or when the hub
        /// does not have it at all.
        /// </summary>
        public bool Io0Error => m_usageManager.GetPointConflicts(IoPointName.Io0).Any() || !Io0Found;
        public bool Io1Error => m_usageManager.GetPointConflicts(IoPointName.Io1).Any() || !Io1Found;
        public bool Io2Error => m_usageManager.GetPointConflicts(IoPointName.Io2).Any() || !Io2Found;
        public bool Io3Error => m_usageManager.GetPointConflicts(IoPointName.Io3).Any() || !Io3Found;
        public bool Io4Error => m_usageManager.GetPointConflicts(IoPointName.Io4).Any() || !Io4Found;
        public bool Io5Error => m_usageManager.GetPointConflicts(IoPointName.Io5).Any() || !Io5Found;
        public bool Io6Error => m_usageManager.GetPointConflicts(IoPointName.Io6).Any() || !Io6Found;
        public bool Io7Error => m_usageManager.GetPointConflicts(IoPointName.Io7).Any() || !Io7Found;
        public bool Io8Error => m_usageManager.GetPointConflicts(IoPointName.Io8).Any() || !Io8Found;
        public bool Io9Error => m_usageManager.GetPointConflicts(IoPointName.Io9).Any() || !Io9Found;
        public bool Io10Error => m_usageManager.GetPointConflicts(IoPointName.Io10).Any() || !Io10Found;
        public bool Io11Error => m_usageManager.GetPointConflicts(IoPointName.Io11).Any() || !Io11Found;
        public bool Io12Error => m_usageManager.GetPointConflicts(IoPointName.Io12).Any() || !Io12Found;

        public bool M0Conflict => m_usageManager.GetMotorConflicts(MotorNum.Motor0).Any();
        public bool M1Conflict => m_usageManager.GetMotorConflicts(MotorNum.Motor1).Any();
        public bool M2Conflict => m_usageManager.GetMotorConflicts(MotorNum.Motor2).Any();
        public bool M3Conflict => m_usageManager.GetMotorConflicts(MotorNum.Motor3).Any();

        public IFieldVM? M0Status { get; }
        public IFieldVM? M1Status { get; }
        public IFieldVM? M2Status { get; }
        public IFieldVM? M3Status { get; }

        /// <summary>
        /// Returns true only when both fields exist, the motor reads as connected and its
        /// model-type field reads false; for example connected true and model false gives true,
        /// while a missing or unconnected motor gives false. The index must be 0 to 3.
        /// </summary>
        public bool VelOnly(int motor)
        {
            if (m_velocityModeList[motor] == null ||
                m_motorConnectedList[motor] == null ||
                !m_motorConnectedList[motor]!.ValueBool) return false;

            return !m_velocityModeList[motor]!.ValueBool;
        }

        /// <summary>
        /// With a motor selected each point is checked against that motor; otherwise every
        /// highlight is cleared.
        /// </summary>
        private void UpdateAllIoPointActiveUsages()
        {
            Action<IoPointName> action = (MotorSelected)
                ? new Action<IoPointName>(p => UpdateIoPointActiveUsage(p))
                : new Action<IoPointName>(p => SetIoPointActiveUsage(p, false));

            foreach (IoPointName ioPoint in m_ioPointActiveUsageNames.Keys)
            {
                action(ioPoint);
            }
        }

        private void UpdateIoPointActiveUsage(IoPointName ioPoint)
        {
            // The point is highlighted when any of its usages belongs to the current motor and
            // counts for it.
            var motorUsesPoint = false;
            foreach (IoPointUsage usage in m_usageManager.GetPointUsages(ioPoint))
            {
                if (usage.Motor == CurrentMotorNum)
                {
                    if (!VelOnly((int)usage.Motor))
                    {
                        motorUsesPoint = true;
                    }
                    else
                    {
                        // For a velocity-only motor, usages keyed "Home Switch" or "Position
                        // Capture" do not count; any other usage by that motor still highlights
                        // the point.
                        if (usage.Field.Key != "Home Switch" && usage.Field.Key != "Position Capture")
                            motorUsesPoint = true;
                    }
                }
            }

            SetIoPointActiveUsage(ioPoint, motorUsesPoint && MotorSelected);
        }

        private void SetIoPointActiveUsage(IoPointName ioPoint, bool newValue)
        {
            // Exclusive-or is true only when the cached and new values differ, so an unchanged
            // value raises no notification.
            if (m_ioPointActiveUsages[ioPoint] ^ newValue)
            {
                m_ioPointActiveUsages[ioPoint] = newValue;
                OnPropertyChanged(m_ioPointActiveUsageNames[ioPoint]);
            }
        }
        #endregion IOPoints Binding Variables

        #region Subcomponent Variables

        public IpHubEncConfigControlVM EncConfigVM { get; }
        public IpHubIoConfigControlVM IoConfigVM { get; }
        public IpHubMotorConfigSummaryControlVM MotorConfigSummaryVM { get; }

        #endregion Subcomponent Variables

        #region Num Variables
        public IoPointName CurrentIoPointName
        {
            get => m_currentIoPointName;
            set
            {
                // An unchanged value returns early, so neither a notification nor a new conflict
                // message box follows.
                if (value == m_currentIoPointName) return;

                m_currentIoPointName = value;
                OnPropertyChanged(nameof(CurrentIoPointName));

                UpdateIoPointNum();
            }
        }

        /// <summary>
        /// Acts only while neither a motor nor the encoder is selected, that is, while the I/O
        /// panel is the active one.
        /// </summary>
        private void UpdateIoPointNum()
        {
            if (!m_mtrSelected && !m_encSelected)
            {
                switch (m_currentIoPointName)
                {
                    case IoPointName.Io0:
                        IoConfigVM.SelectPoint(Io0);
                        break;
                    case IoPointName.Io1:
                        IoConfigVM.SelectPoint(Io1);
                        break;
                    case IoPointName.Io2:
                        IoConfigVM.SelectPoint(Io2);
                        break;
                    case IoPointName.Io3:
                        IoConfigVM.SelectPoint(Io3);
                        break;
                    case IoPointName.Io4:
                        IoConfigVM.SelectPoint(Io4);
                        break;
                    case IoPointName.Io5:
                        IoConfigVM.SelectPoint(Io5);
                        break;
                    case IoPointName.Io6:
                        IoConfigVM.SelectPoint(Io6);
                        break;
                    case IoPointName.Io7:
                        IoConfigVM.SelectPoint(Io7);
                        break;
                    case IoPointName.Io8:
                        IoConfigVM.SelectPoint(Io8);
                        break;
                    case IoPointName.Io9:
                        IoConfigVM.SelectPoint(Io9);
                        break;
                    case IoPointName.Io10:
                        IoConfigVM.SelectPoint(Io10);
                        break;
                    case IoPointName.Io11:
                        IoConfigVM.SelectPoint(Io11);
                        break;
                    case IoPointName.Io12:
                        IoConfigVM.SelectPoint(Io12);
                        break;
                    // Any value outside Io0 to Io12, such as the constructor's sentinel, clears
                    // the selection in the I/O panel.
                    default:
                        IoConfigVM.SelectPoint(null);
                        break;
                }

                // Runs after the selection so that a message box, if any, describes the point just
                // chosen.
                TryDisplayIoPointConflicts(m_currentIoPointName);
            }
        }

        public bool EncSelected
        {
            get => m_encSelected;
            set
            {
                // SetProperty returns false and raises nothing when the value is unchanged, so the
                // panels are refreshed only on a real change.
                if (!SetProperty(ref m_encSelected, value)) return;

                // Both panels are refreshed because each one's guard depends on the encoder flag;
                // selecting the encoder makes both do nothing.
                UpdateIoPointNum();
                UpdateMotorNum();
            }
        }

        public MotorNum CurrentMotorNum
        {
            get => m_currentMtrNum;
            set
            {
                if (!SetProperty(ref m_currentMtrNum, value)) return;

                UpdateMotorNum();
                // Without a motor selected all highlights are already false, so there is nothing
                // to recompute.
                if (MotorSelected)
                    UpdateAllIoPointActiveUsages();
            }
        }

        public bool MotorSelected
        {
            get => m_mtrSelected;
            set
            {
                if (!SetProperty(ref m_mtrSelected, value)) return;

                // The motor panel and conflict check run first, then the I/O panel, which does
                // nothing while a motor is selected, then the highlights for the new state.
                UpdateMotorNum();
                UpdateIoPointNum();
                UpdateAllIoPointActiveUsages();
            }
        }

        /// <summary>
        /// Shows any conflict for the current motor before the summary panel switches to it.
        /// </summary>
        private void UpdateMotorNum()
        {
            if (m_mtrSelected && !m_encSelected)
            {
                TryDisplayMotorConflicts(m_currentMtrNum);
                MotorConfigSummaryVM.SelectMotor(m_currentMtrNum);
            }
        }

        public IRelayCommand<IIoPointVM?> GoToIoPointUsageCommand { get; }

        /// <summary>
        /// Jumps to the lowest-numbered motor that conflicts on the point, or, when the point has
        /// no conflicts, to the lowest-numbered motor that uses it.
        /// </summary>
        public void GoToIoPointUsage(IIoPointVM? ioPoint)
        {
            if (ioPoint == null)
                return;

            // Conflicts take precedence over plain usages; the conflict map's keys are the usages
            // involved.
            var usages = m_usageManager.GetPointConflicts(ioPoint.Name).Any()
                ? m_usageManager.GetPointConflicts(ioPoint.Name).Keys
                : m_usageManager.GetPointUsages(ioPoint.Name);
            // The first entry seeds the minimum, so the point is expected to have at least one
            // conflict or usage.
            var minUsage = usages.First();
            // For example, usages by Motor2 and Motor1 leave Motor1 as the minimum.
            foreach (var usage in usages)
            {
                if (usage.Motor < minUsage.Motor)
                {
                    minUsage = usage;
                }
            }

            // The motor is set before selection turns on, so its setter does nothing visible;
            // MotorSelected then shows that motor's conflicts and summary once. Clearing the
            // encoder last lets UpdateMotorNum run if the encoder had been selected.
            CurrentMotorNum = minUsage.Motor;
            MotorSelected = true;
            EncSelected = false;
        }

        #endregion Num Variables

        #region Display Conflicts

        /// <summary>
        /// A null string from the manager means no conflict and no message box.
        /// </summary>
        private void TryDisplayIoPointConflicts(IoPointName ioPoint)
        {
            var conflictStr = m_usageManager.GetPointConflictString(ioPoint);
            if (conflictStr != null)
            {
                // The title number is the offset from Io0, so Io7 gives "I/O 7 Bad Config".
                App.ShowMessageBox(new MessageBoxParamGroup(conflictStr,
                    string.Format("I/O {0} Bad Config", ioPoint - IoPointName.Io0), MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK));
            }
        }

        private void TryDisplayMotorConflicts(MotorNum motor)
        {
            var conflictStr = m_usageManager.GetMotorConflictString(motor);
            if (conflictStr != null)
            {
                // The title uses the motor enum's integer value.
                App.ShowMessageBox(new MessageBoxParamGroup(conflictStr,
                    string.Format("Motor {0} Bad Config", (int)motor),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
            }
        }

        #endregion Display Conflicts

        #region IDisposable

        /// <summary>
        /// Handlers are detached before the objects that raise them are disposed, and the usage
        /// manager is disposed last after its three handlers are removed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing once the flag is set.
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_motorsAvail?.ValueChanged.RemoveHandler(MotorsAvail_ValueChanged);
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Update_ShowAccessWarning);

                    for (int i = 0; i < 4; ++i)
                    {
                        if (m_velocityModeList[i] != null)
                        {
                            m_velocityModeList[i]!.ValueChanged.RemoveHandler(VelocityMode_ConfigChanged);
                            m_velocityModeList[i]!.Dispose();
                        }

                        if (m_motorConnectedList[i] != null)
                        {
                            m_motorConnectedList[i]!.ValueChanged.RemoveHandler(VelocityMode_ConfigChanged);
                            m_motorConnectedList[i]!.Dispose();
                        }
                    }

                    M0Status?.Dispose();
                    M1Status?.Dispose();
                    M2Status?.Dispose();
                    M3Status?.Dispose();

                    EncConfigVM.Dispose();
                    MotorConfigSummaryVM.Dispose();
                    // The exceptions view model came from the exceptions manager, so it is
                    // released through that manager rather than disposed here.
                    IoHubExceptionManager.RemoveExceptionsVM(m_node);
                    IoConfigVM.Dispose();
                    m_usageManager.IoPointUsagesChanged.RemoveHandler(IoPointUsages_Changed);
                    m_usageManager.IoPointConflictsChanged.RemoveHandler(IoPointConflicts_Changed);
                    m_usageManager.MotorConflictsChanged.RemoveHandler(MotorConflicts_Changed);
                    m_usageManager.Dispose();
                }
                m_disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
