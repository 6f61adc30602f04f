/*
 * Chooses the tuning option first offered for a node and builds warning text about its enable
 * inputs. The constructor sets TuningOption, and whether the current-tuning and auto-tune choices
 * are enabled, from the config file source, the firmware major version and the hardware platform.
 * Changes to the enable-request fields then raise change notifications for HardwareDisabled and
 * WarningMessage. DisableDrive clears the software enable request and waits a short time for the
 * disabled bit.
 */
using System;
using System.Diagnostics;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class ClearPathTuningAlertVM : ObservableObject, IRebindToActiveNode
    {
        #region Private Variables

        private readonly IFieldVM m_hardwareEnableRequestField;
        private readonly IFieldVM m_softwareEnableRequestField;
        private readonly IFieldVM m_disabledField;
        private TuningOptions m_tuningOption;


        #endregion

        #region Constructors

        /// <summary>
        /// This was added to support the BindingProxy used to get unit test data
        /// FOR UNIT TEST USE ONLY
        /// </summary>
        public ClearPathTuningAlertVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        {
        }

        internal ClearPathTuningAlertVM(INode node, IFieldVMFactory fieldFactory)
        {
            if (node == null)
                throw new System.ArgumentNullException(nameof(node));

            DontAskAboutTuningOnLoadField = fieldFactory.Create(node, ParameterKeys.BoardCfg_Header, "DontAskAboutLoad");

            // If the field is missing, the result is AutoTune with current tuning enabled. A
            // nonzero ConfigFileSource gives RunCurrentTuning. A zero value gives RunCurrentTuning
            // only for firmware major below 2; otherwise it gives AutoTune with current tuning
            // disabled, including when the version parameter is missing or is not a firmware
            // version parameter.
            if (node.TryGetField(ParameterKeys.BoardCfg_Header, "ConfigFileSource", out var field))
            {
                if (field.Value == 0)
                {
                    if (node.TryGetParamBase(ParameterKeys.PwrSt_Ver, out var version))
                    {
                        if (version is IFirmwareVersionParam firmwareVersionParam &&
                            firmwareVersionParam.Major < 2)
                        {
                            TuningOption = TuningOptions.RunCurrentTuning;
                            CurrentTuningEnabled = true;
                        }
                        else
                        {
                            TuningOption = TuningOptions.AutoTune;
                            CurrentTuningEnabled = false;
                        }
                    }
                    else
                    {
                        TuningOption = TuningOptions.AutoTune;
                        CurrentTuningEnabled = false;
                    }
                }
                else
                {
                    TuningOption = TuningOptions.RunCurrentTuning;
                    CurrentTuningEnabled = true;
                }
            }
            else
            {
                TuningOption = TuningOptions.AutoTune;
                CurrentTuningEnabled = true;
            }

            // The hardware enable request is a ParamEmptyVM named "hwEnableReq" and is not read
            // from the node here.
            m_hardwareEnableRequestField = new ParamEmptyVM("hwEnableReq");
            m_softwareEnableRequestField = fieldFactory.Create(node, ParameterKeys.Status_Rt, "EnableReq");

            m_hardwareEnableRequestField.ValueChanged.AddHandler(HardwareEnable_ValueChanged);
            m_softwareEnableRequestField.ValueChanged.AddHandler(SoftwareEnable_ValueChanged);

            // On kPlatformE auto-tune cannot be chosen, so an AutoTune default becomes Cancel;
            // RunCurrentTuning is kept.
            if (node.HardwarePlatform == cliMNOptionReg._hwPlatforms.kPlatformE)
            {
                if (TuningOption == TuningOptions.AutoTune)
                    TuningOption = TuningOptions.Cancel;

                AutoTuningEnabled = false;
            }
            else
            {
                AutoTuningEnabled = true;
            }

            // Read by DisableDrive to see when the drive reports disabled.
            m_disabledField = fieldFactory.Create(node, ParameterKeys.Status_Alerts, "Disabled");
        }

        #endregion

        #region Functions

        private void HardwareEnable_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(HardwareDisabled));
            OnPropertyChanged(nameof(WarningMessage));
        }

        private void SoftwareEnable_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(WarningMessage));
        }


        #endregion

        #region Properties

        public TuningOptions TuningOption
        {
            get => m_tuningOption;

            [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(m_tuningOption))]
            set
            {
                // WarningMessage depends on TuningOption, so it is raised again only when the
                // option actually changed.
                if (SetProperty(ref m_tuningOption, value))
                {
                    OnPropertyChanged(nameof(WarningMessage));
                }

            }
        }

        public bool AutoTuningEnabled { get; }

        public bool CurrentTuningEnabled { get; }

        public string? WarningMessage
        {
            // RunCurrentTuning needs no warning. An asserted hardware enable takes priority over a
            // software enable; with neither asserted the result is null.
            get
            {
                if (TuningOption == TuningOptions.RunCurrentTuning)
                    return null;

                if (m_hardwareEnableRequestField.ValueBool)
                    return "De-assert the HW Enable input to proceed.";

                if (m_softwareEnableRequestField.ValueBool)
                    return "Clicking Next will clear the SW Enable";

                return null;
            }
        }

        public IFieldVM DontAskAboutTuningOnLoadField { get; }

        /// <summary>
        /// True while the hardware enable request reads false.
        /// </summary>
        public bool HardwareDisabled => !m_hardwareEnableRequestField.ValueBool;

        #endregion

        #region Disable Method

        /// <summary>
        /// Disable the drive
        /// </summary>
        public void DisableDrive()
        {
            // Does nothing when the software enable is already off or when the current tuning is
            // kept.
            if (m_softwareEnableRequestField.ValueBool && TuningOption != TuningOptions.RunCurrentTuning)
            {
                m_softwareEnableRequestField.ValueBool = false;

                // Now we block (off thread) until the disabled bit is asserted but timeout after some amount of time
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Spins until the Disabled field reads true or 1200 ms have passed, whichever
                // comes first, holding the calling thread for that time.
                do { } while (!m_disabledField.ValueBool && sw.ElapsedMilliseconds < 1200);
                sw.Stop();
            }
        }

        #endregion

        #region IDisposable Methods

        /// <summary>
        /// Guarded by IsDisposed. Detaches both enable handlers and disposes all four field view
        /// models.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_hardwareEnableRequestField.ValueChanged.RemoveHandler(HardwareEnable_ValueChanged);
                    m_softwareEnableRequestField.ValueChanged.RemoveHandler(SoftwareEnable_ValueChanged);

                    m_hardwareEnableRequestField.Dispose();
                    m_softwareEnableRequestField.Dispose();
                    m_disabledField.Dispose();
                    DontAskAboutTuningOnLoadField.Dispose();
                }
            }
        }

        #endregion

    }
}
