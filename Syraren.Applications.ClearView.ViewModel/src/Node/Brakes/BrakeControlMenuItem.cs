/*
 * One brake control style entry for a given brake, sharing a single brake control with its sibling
 * entries. Each entry subscribes to the brake control's change event and recomputes Selected by
 * comparing its style with the brake's current state. Choosing one entry through its command
 * therefore updates the checks of all its siblings. The label comes from a static lookup table.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Nodes.Brakes;
using Syraren.Utilities.MvvmToolKit;
using BrakeControls = sFndCLIWrapper.cliIBrakeControl._BrakeControls;

namespace Syraren.Applications.ClearView.ViewModel.Node.Brakes
{
    public class BrakeControlMenuItem : ObservableObject
    {
        private readonly IBrakeControl m_brakeControl;
        private readonly BrakeControls m_brakeControlStyle;
        private readonly BrakeNumber m_brakeNum;

        public BrakeControlMenuItem(IBrakeControl brakeControl, BrakeControls brakeControlStyle, BrakeNumber brakeNum)
        {
            m_brakeControl = brakeControl;
            m_brakeControlStyle = brakeControlStyle;
            m_brakeNum = brakeNum;
            // A style missing from the table makes this indexer throw KeyNotFoundException, so
            // only the five listed styles can be constructed.
            Display = BrakeTypeToDisplayValue[m_brakeControlStyle];
            SetBrakeControlCommand = new RelayCommand(SetBrakeControl);
            m_brakeControl.BrakeControlChanged.AddHandler(BrakeControl_BrakeControlChanged);
            // Called once directly so Selected starts in step with the brake's current state.
            BrakeControl_BrakeControlChanged(this, EventArgs.Empty);
        }

        public bool Available => m_brakeControl.Available;

        public string Display { get; }

        public IRelayCommand SetBrakeControlCommand { get; }

        private void SetBrakeControl()
        {
            // Writes the style for this entry's brake number only; the resulting change event
            // refreshes Selected on every subscribed entry.
            m_brakeControl.SetControlState(m_brakeNum, m_brakeControlStyle);
        }

        private void BrakeControl_BrakeControlChanged(object sender, EventArgs e)
        {
            Selected = m_brakeControlStyle == m_brakeControl.GetControlState(m_brakeNum);
            // Available has no backing field, so its change is announced here each time the brake
            // control reports a change.
            OnPropertyChanged(nameof(Available));
        }

        private bool m_isSelected;

        public bool Selected
        {
            get => m_isSelected;
            set => SetProperty(ref m_isSelected, value);
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            base.Dispose(disposing);
            if (disposing)
            {
                SetBrakeControlCommand.Dispose();
                m_brakeControl.BrakeControlChanged.RemoveHandler(BrakeControl_BrakeControlChanged);
            }
        }

        static readonly IDictionary<BrakeControls, string> BrakeTypeToDisplayValue = new Dictionary<BrakeControls, string>
        {
            { BrakeControls.eBrkControlAllowMotion, "Allow Motion (GPO on)" },
            { BrakeControls.eBrkControlPreventMotion, "Prevent Motion (GPO off)" },
            { BrakeControls.eBrkControlAutomatic, "Automatic Brake Control" },
            { BrakeControls.eBrkProgControlledGPOOnly, "GPO on" },
            { BrakeControls.eBrkProgControlledGPOOff, "GPO off" }
        };
    }
}
