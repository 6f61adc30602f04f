/*
 * Builds a read-only, one-line firmware description for a node once, at construction: the firmware
 * name, the version and the configuration checksum, separated by spaces. The version and checksum
 * come from parameter view models made by the given factory, and fixed fallback text is used when
 * either cannot be created. With no node, the value is "N/A". After construction nothing changes:
 * the two events are owned here and never raised, edits throw, and ValueValidate returns the
 * stored text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    public class FirmwareStringVM : ObservableObject, IParameterVM
    {
        /// <summary>
        /// Placeholders appended in the version and checksum positions when the factory cannot
        /// create those view models.
        /// </summary>
        private const string FirmwareVersionFallback = "?.?.?";
        private const string RomSumFallback = "0x0000";

        /// <summary>
        /// One shared empty collection returned by GetAllFields, so no list is allocated per call.
        /// </summary>
        private static readonly IReadOnlyCollection<IFieldVM> EmptyFields = new List<IFieldVM>();

        private readonly string m_value;
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<string>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        internal FirmwareStringVM(INode node, IParamVMFactory paramViewModelFactory, string label = "Firmware")
        {
            this.Label = label;

            // If there is no node bound or attached, we won't be able to populate the fields.
            if (node == null)
            {
                // Returning here leaves ParamGroup at its default value, because it is only
                // assigned at the end of the constructor.
                this.m_value = "N/A";
                return;
            }

            // Firmware version field order and data type are stable.
            StringBuilder sb = new StringBuilder();
            sb.Append(node.GetFirmwareNameString());
            sb.Append(' ');
            (bool versionWasSuccessful, IParameterVM fwVersion) =
                paramViewModelFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.cliCmd_IdSubAddress, ParamNameFormatEnum.Long);
            // Example: a name "NAME", a version "1.2.3" and a checksum "0x1A2B" give "NAME 1.2.3
            // 0x1A2B"; if the version lookup fails, the result is "NAME ?.?.? 0x1A2B".
            if (versionWasSuccessful)
                sb.Append(fwVersion.Value);
            else
                sb.Append(FirmwareVersionFallback);
            sb.Append(' ');
            (bool romSumWasSuccessful, IParameterVM romCheckSum) =
                paramViewModelFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.cliCmd_ConfigChecksum, ParamNameFormatEnum.Long);
            if (romSumWasSuccessful)
                sb.Append(romCheckSum.Value);
            else
                sb.Append(RomSumFallback);

            this.m_value = sb.ToString();
            // The group is read from the version view model whether or not TryCreate reported
            // success.
            this.ParamGroup = fwVersion.ParamGroup;
        }

        #region IParameterVM

        /// <inheritdoc/>
        IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged => this.m_valueChanged;

        /// <inheritdoc/>
        /// <remarks>
        /// The firmware version can never be changed through this class.
        /// </remarks>
        IWeakEvent<EventArgs> IParameterVM.WriteAccessChanged => this.m_writeAccessChanged;

        #endregion

        /// <inheritdoc/>
        public string Value
        {
            get
            {
                return this.m_value;
            }
            set
            {
                // The text is fixed at construction, so setting it throws.
                throw new NotImplementedException();
            }
        }

        /// <inheritdoc/>
        public string Label { get; }

        /// <inheritdoc/>
        public sFndCLIWrapper.ParamGroups ParamGroup { get; }

        /// <inheritdoc/>
        public ParamViewModeEnum ParamViewMode
        {
            get { return ParamViewModeEnum.Application; }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <inheritdoc/>
        public bool CanModify => false;

        /// <inheritdoc/>
        public sFndCLIWrapper.cliNodeAccessLevel AccessLevel => sFndCLIWrapper.cliNodeAccessLevel.cliAccessLevel_Admin;

        /// <inheritdoc/>
        public bool NonVolatile => true;

        /// <inheritdoc/>
        public string FormatString
        {
            get { return "FirmwareName Major.Minor.Build RomSum"; }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <inheritdoc/>
        public string Units => string.Empty;

        /// <inheritdoc/>
        public IReadOnlyCollection<IFieldVM> GetAllFields()
        {
            return EmptyFields;
        }

        /// <inheritdoc/>
        public ushort DriveParamIndex => ushort.MaxValue;

        /// <inheritdoc/>
        public sFndCLIWrapper.ParameterKeys ParameterKey => 0;

        /// <inheritdoc/>
        public string Key => string.Empty;

        /// <inheritdoc/>
        public string ValueValidate(string value)
        {
            // Cannot change firmware version.
            return this.m_value;
        }

        /// <inheritdoc/>
        public string MaxValue => throw new NotImplementedException();

        /// <summary>
        /// Disposes the two event objects created by this class; no handlers were attached to the
        /// node.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                this.m_valueChanged.Dispose();
                this.m_writeAccessChanged.Dispose();
            }
        }
    }
}
