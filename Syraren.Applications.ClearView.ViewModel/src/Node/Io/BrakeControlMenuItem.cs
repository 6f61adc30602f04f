/*
 * Represents one choice in a brake override menu. It resolves the named I/O point on the control
 * and stores the value this choice writes, and its command writes that value to the point.
 * Selected is true while the point's value equals the stored value; it is recomputed once at
 * construction and on every IoControlChanged. Dispose removes that handler.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node.Io
{
    /// <summary>
    /// Individual brake control menu item
    /// </summary>
    public class BrakeControlMenuItem : ObservableObject, IDisposable
    {
        /// <summary>
        /// Mapping from brake control style number to selectable string elements
        /// </summary>
        private static readonly IDictionary<cliIBrakeControl._BrakeControls, string> BrakeTypeToDisplayValue = new Dictionary<cliIBrakeControl._BrakeControls, string>
        {
            { cliIBrakeControl._BrakeControls.BRAKE_ALLOW_MOTION,  "Allow Motion (GPO on)" },
            { cliIBrakeControl._BrakeControls.BRAKE_PREVENT_MOTION,     "Prevent Motion (GPO off)" },
            { cliIBrakeControl._BrakeControls.BRAKE_AUTOCONTROL,         "Automatic Brake Control" },
            { cliIBrakeControl._BrakeControls.GPO_ON,        "GPO on" },
            { cliIBrakeControl._BrakeControls.GPO_OFF,       "GPO off" }
        };

        public BrakeControlMenuItem(IIoControl brakeControl, IoPointName brakeNum, cliIBrakeControl._BrakeControls brakeControlStyle, uint? valueOverride = null)
        {
            // Construction fails when the control has no point of that name; BrakeControlMenu
            // catches this and falls back to an empty list.
            if (!brakeControl.TryGetIoPoint(brakeNum, out IIoPoint? brakeIoPoint))
            {
                throw new ArgumentNullException(
                    nameof(brakeNum),
                    $"Brake control has no I/O point matching requested name {brakeNum}"
                    );
            }

            m_brakeControl = brakeControl;
            m_brakeIoPoint = brakeIoPoint;
            // Without an override the enum value itself is stored; for example, the GPO on item
            // built with 1 stores 1, while the motion items store their enum values.
            m_brakeValue = valueOverride ?? (uint)brakeControlStyle;
            // The indexer throws KeyNotFoundException for a style missing from the table; all five
            // styles the menu uses are listed.
            Display = BrakeTypeToDisplayValue[brakeControlStyle];

            SetBrakeControlCommand = new RelayCommandWrapper(SetBrakeControl);

            m_brakeControl.IoControlChanged.AddHandler(BrakeControl_BrakeControlChanged);
            // Called directly so Selected is correct before the first change event arrives.
            BrakeControl_BrakeControlChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Determine if the  node can be overridden
        /// </summary>
        public bool Available => m_brakeControl.Available;

        /// <summary>
        /// User facing tag for display
        /// </summary>
        public string Display { get; }

        /// <summary>
        /// Relay command used to override the brake function
        /// </summary>
        public IRelayCommand SetBrakeControlCommand { get; }

        private void SetBrakeControl()
        {
            // Writes the same stored value that Selected compares against.
            m_brakeIoPoint.Value = m_brakeValue;
        }

        private void BrakeControl_BrakeControlChanged(object? sender, EventArgs e)
        {
            // All items of one menu share the same point, so at most one of them matches unless
            // two store the same value.
            Selected = m_brakeIoPoint.Value == m_brakeValue;
            OnPropertyChanged(nameof(Available));
        }

        /// <summary>
        /// Determine if this item is the currently selected override
        /// </summary>
        public bool Selected
        {
            get => m_isSelected;
            private set => SetProperty(ref m_isSelected, value);
        }

        #region private members
        private readonly IIoControl m_brakeControl;
        private readonly IIoPoint m_brakeIoPoint;
        private readonly uint m_brakeValue;
        private bool m_isSelected;
        private bool m_disposed;
        #endregion

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Removes the handler added in the constructor from the shared control.
                    m_brakeControl.IoControlChanged.RemoveHandler(BrakeControl_BrakeControlChanged);
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable
    }
}
