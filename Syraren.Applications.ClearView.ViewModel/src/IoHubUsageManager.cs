/*
 * Keeps, for each hub I/O point, the motor functions assigned to it and the conflicts those
 * assignments raise, and mirrors the same conflicts per motor so both views show the same
 * problems. The constructor wraps each available point and each motor I/O config parameter in view
 * models and subscribes to their change events. It then seeds the usage and conflict maps from the
 * current field values. After that, a point mode change re-checks every usage on that point, and a
 * motor field change moves one usage from its old point to its new one. Three weak events say
 * which point or motor must refresh, and the text builders turn the conflict maps into warning
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node.Io;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    // The IO point usage information becomes tricky when dealing with a direct value set,
    // such as writing to the IpMotorIoConfigVM.HomeSwitch property. Do not do that.
    // Bind the VM to a control directly (e.g., a RadioButton) then rely on the VM.MotorConfigChanged
    // message to trigger an update to the conflicts.
    internal class IoHubUsageManager : IDisposable
    {
        /// <summary>
        /// Hub parameter keys: one bit field tells which motors are present, one base is added to a
        /// motor number to reach that motor's connection parameter, and an inclusive range of motor
        /// I/O config keys ends two keys later when both motors are present.
        /// </summary>
        private const int MotorConnectionsParamKey = 62;
        private const int MotorConnectedParamKeyBase = 647;
        private const int FirstMotorIoConfigParamKey = 651;
        private const int LastSingleMotorIoConfigParamKey = 652;
        private const int LastDualMotorIoConfigParamKey = 654;

        /// <summary>
        /// Throws before any state is built if the hub has no I/O control, because every other
        /// member relies on m_hubNode and on the maps filled here.
        /// </summary>
        public IoHubUsageManager(IIpHubNode hubNode)
        {
            if (hubNode.IoControl is null)
            {
                throw new ArgumentException("Problem getting hubNode's IoControl", nameof(hubNode));
            }

            this.m_hubNode = hubNode;

            // We need to enumerate over the standard IoPoints 100 to 112 in x64 hubs
            for (int i = (int)IoPointName.Io0; i <= (int)IoPointName.Io12; i++)
            {
                var name = (IoPointName)i;
                // A point the hub doesn't report gets no view model and no map entries. m_ioPoints
                // keeps enum order, and the field-value indexing below depends on that order.
                if (hubNode.IoControl.TryGetIoPoint(name, out var model))
                {
                    IIoPointVM vm = new IoPointVM(model);
                    vm.ConfigChanged.AddHandler(this.IoPointConfig_ValueChanged);
                    this.m_ioPoints.Add(vm);
                    // Every listed point gets an empty usage list and an empty conflict dictionary
                    // up front, so later code can index both maps by name without checking first.
                    this.m_ioPointUsageMap.Add(vm.Name, new List<IoPointUsage>());
                    this.m_ioPointConflictMap.Add(vm.Name, new Dictionary<IoPointUsage, IoConflicts>());
                }
            }

            // Check if the motor availability is 3 (0b11) meaning both motors are available
            int motorLimit;
            // The return value is ignored; the null check below covers a lookup that yields no
            // parameter, and that case falls through to the single-motor range.
            hubNode.TryGetBitFieldParam((sFndCLIWrapper.ParameterKeys)MotorConnectionsParamKey, out IBitFieldParam motorConnectedParam);
            if (!(motorConnectedParam is null)
                && motorConnectedParam.TryGetField("MotorsAvail", out var field)
                && field.Value == 3)
            {
                // Possibly add parameters for motor two
                motorLimit = LastDualMotorIoConfigParamKey;
            }
            else
            {
                // If not, we only want to populate the values for motor one
                motorLimit = LastSingleMotorIoConfigParamKey;
            }

            // The range is inclusive, so the single-motor case creates two config view models (651
            // and 652) and the dual case creates four (651 to 654).
            for (int i = FirstMotorIoConfigParamKey; i <= motorLimit; i++)
            {
                var paramKey = (sFndCLIWrapper.ParameterKeys)i;
                IpMotorIoConfigVM ioConfig = new IpMotorIoConfigVM(hubNode, paramKey);

                // Add event handler for changes to motor configuration
                ioConfig.MotorConfigChanged.AddHandler(this.MotorIoConfig_ValueChanged);

                // Add the conflict dictionaries for each motor and point
                this.m_motorConflictMap.Add((MotorNum)(int)ioConfig.MotorIndex, new Dictionary<MotorUsage, IoConflicts>());

                // Creation order is kept; CheckIoPointChangeValid later indexes this list by motor
                // number.
                this.m_motorIoConfigs.Add(ioConfig);
            }

            // Go through all usages and determine configuration conflicts
            this.PopulateUsageAndConflicts();
        }

        /// <summary>
        /// Runs once at construction. Each field of every motor config becomes a usage keyed by its
        /// motor and field, and the field's value is read as a zero-based position in m_ioPoints.
        /// For example, a value of 2 lands on m_ioPoints[2], while a value at or past the point
        /// count adds no usage.
        /// </summary>
        private void PopulateUsageAndConflicts()
        {
            foreach (var ioConfig in this.m_motorIoConfigs)
            {
                foreach (var pf in ioConfig.AllFields)
                {
                    IoPointUsage usage = new IoPointUsage
                    {
                        Motor = (MotorNum)(int)ioConfig.MotorIndex,
                        Field = pf
                    };

                    if (pf.Value < this.m_ioPoints.Count)
                    {
                        // AddUsage also works out conflicts and raises events, but nothing has
                        // subscribed yet at this point.
                        this.AddUsage(this.m_ioPoints[(int)pf.Value], usage);
                    }
                }
            }
        }

        /// <summary>
        /// Raised with a point's name when a motor field change adds a usage to that point or takes
        /// one from it.
        /// </summary>
        public IWeakEvent<IoPointName> IoPointUsagesChanged => this.m_ioPointUsagesChanged;

        /// <summary>
        /// Returns the live list from the map, not a copy, so callers see later changes. An unknown
        /// point gets a fresh empty list that is not stored.
        /// </summary>
        public IList<IoPointUsage> GetPointUsages(IoPointName point)
        {
            if (this.m_ioPointUsageMap.TryGetValue(point, out var usages))
            {
                return usages;
            }

            return new List<IoPointUsage>();
        }

        // Used for checking if RJ45 connector is different color
        public bool AreTherePointUsages(IoPointName point)
        {
            // Returns true at the first usage that counts: one whose motor's connection field
            // can't be read or reads 0, any usage other than home switch or position capture, or
            // one of those two on a motor whose model type reads non-zero. A home switch or
            // position capture usage is skipped when the model type can't be read or reads 0, so a
            // point used only that way reports false.
            if (this.m_ioPointUsageMap.TryGetValue(point, out var usages))
            {
                foreach (var usage in usages)
                {
                    // The connection parameter key is the base plus the motor's numeric value; a
                    // motor whose value is 1 reads key 648.
                    if (!this.m_hubNode.TryGetField((sFndCLIWrapper.ParameterKeys)(MotorConnectedParamKeyBase + (int)usage.Motor), "MotorConnected", out var motorConnectedParam)
                        || (!(motorConnectedParam is null) && motorConnectedParam.Value == 0))
                    {
                        return true;
                    }

                    if (usage.Field.Key == "Home Switch" || usage.Field.Key == "Position Capture")
                    {
                        if (!this.m_hubNode.TryGetField((sFndCLIWrapper.ParameterKeys)(MotorConnectedParamKeyBase + (int)usage.Motor), "MotorModelType", out var motorModelTypeParam))
                        {
                            continue;
                        }
                        else if (!(motorModelTypeParam is null) && motorModelTypeParam.Value == 0)
                        {
                            continue;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Raised with a point's name whenever that point's conflict dictionary gains, loses or
        /// updates an entry.
        /// </summary>
        public IWeakEvent<IoPointName> IoPointConflictsChanged => this.m_ioPointConflictsChanged;

        /// <summary>
        /// Returns the live dictionary for the point; an unknown point gets a fresh empty one.
        /// </summary>
        public IDictionary<IoPointUsage, IoConflicts> GetPointConflicts(IoPointName point)
        {
            if (this.m_ioPointConflictMap.TryGetValue(point, out var conflicts))
            {
                return conflicts;
            }

            return new Dictionary<IoPointUsage, IoConflicts>();
        }

        /// <summary>
        /// Returns null when the point has no conflicts. Otherwise it returns a Configuration
        /// Conflicts section, a Brake Conflicts section, or both joined by a newline. Every path
        /// that writes an entry sets at least one flag.
        /// </summary>
        public string GetPointConflictString(IoPointName ioPoint)
        {
            var map = this.GetPointConflicts(ioPoint);

            if (!map.Any())
            {
                return null;
            }

            string configConflicts = string.Empty;
            string brakeConflicts = string.Empty;

            foreach (var kvp in map)
            {
                string usageStr = kvp.Key.Field.Key;
                // The motor number shown is the enum's numeric value.
                uint motorIdx = (uint)kvp.Key.Motor;

                if (kvp.Value.ConfigConflict)
                {
                    // For example, a brake output on motor 1 with a config conflict adds "Motor
                    // 1's Brake Output requires a configuration of Digital Out". Any other field
                    // asks for Digital In, which matches the rule in CheckForConflicts.
                    configConflicts += $"\n - Motor {motorIdx}'s {usageStr} requires a configuration of " + (usageStr == "Brake Output" ? "Digital Out" : "Digital In");
                }

                if (kvp.Value.BrakeConflict)
                {
                    brakeConflicts += $"\n - Motor {motorIdx} cannot share a Brake Output";
                }
            }

            string report = "";
            if (!string.IsNullOrEmpty(configConflicts))
            {
                report += "Configuration Conflicts:";
                report += configConflicts;
            }

            if (!string.IsNullOrEmpty(brakeConflicts))
            {
                if (!string.IsNullOrEmpty(report))
                {
                    report += "\n";
                }

                report += "Brake Conflicts:";
                report += brakeConflicts;
            }

            return report;
        }

        public IWeakEvent<MotorNum> MotorConflictsChanged => this.m_motorConflictsChanged;

        /// <summary>
        /// The loop makes sure some config view model has this MotorIndex before the indexer is
        /// used, because a motor without a config never got a dictionary.
        /// </summary>
        public IDictionary<MotorUsage, IoConflicts> GetMotorConflicts(MotorNum motor)
        {
            // Make sure this motor exists
            foreach (var ioConfig in this.m_motorIoConfigs)
            {
                if (ioConfig.MotorIndex == (uint)motor)
                {
                    return this.m_motorConflictMap[motor];
                }
            }

            // If we didn't find it, return an empty dictionary
            return new Dictionary<MotorUsage, IoConflicts>();
        }

        /// <summary>
        /// Built the same way as GetPointConflictString, but worded from the motor's side, with the
        /// point shown as a number.
        /// </summary>
        public string GetMotorConflictString(MotorNum motorNum)
        {
            var map = this.GetMotorConflicts(motorNum);

            if (!map.Any())
            {
                return null;
            }

            string configConflicts = string.Empty;
            string brakeConflicts = string.Empty;

            foreach (var kvp in map)
            {
                string usageStr = kvp.Key.Field.Key;
                // The point number is its offset from IN_A, so IN_A reads as I/O 0 and the next
                // point as I/O 1.
                int pointIdx = (int)kvp.Key.Point - (int)IoPointName.Io0;

                if (kvp.Value.ConfigConflict)
                {
                    configConflicts += $"\n - To be used as {usageStr}, I/O {pointIdx} must be configured as " + (usageStr == "Brake Output" ? "Digital Out" : "Digital In");
                }


                if (kvp.Value.BrakeConflict)
                {
                    brakeConflicts += $"\n - Brake Output on I/O {pointIdx} cannot be shared";
                }
            }

            string report = "";
            if (!string.IsNullOrEmpty(configConflicts))
            {
                report += "Configuration Conflicts:";
                report += configConflicts;
            }

            if (!string.IsNullOrEmpty(brakeConflicts))
            {
                if (!string.IsNullOrEmpty(report))
                {
                    report += "\n";
                }

                report += "Brake Conflicts:";
                report += brakeConflicts;
            }

            return report;
        }

        /// <summary>
        /// If a point change will cause an issue with a motor configuration, prompt user.
        /// </summary>
        /// <param name="ioPoint">The point to change.</param>
        /// <param name="config">The intended new configuration.</param>
        /// <returns>True if we can make change, false otherwise.</returns>
        public bool CheckIoPointChangeValid(IIoPointVM ioPoint, IoPointConfig config)
        {
            // Only home switch and position capture usages are checked. One blocks the change when
            // its motor's model type reads 0 and the new mode is anything other than None or a
            // digital input.
            bool serverErrorRevert = false;
            List<IoPointUsage> serverRevertUsages = new List<IoPointUsage>();
            string motorsStr = "";
            // The map is indexed directly, so ioPoint must be one of the points built by this
            // manager.
            foreach (var usage in this.m_ioPointUsageMap[ioPoint.Name])
            {
                // Only check upon leaving default IoPointName.IN_A / IoPointName.IN_B configuration
                if (usage.Field.Key == "Home Switch" || usage.Field.Key == "Position Capture")
                {
                    // Make sure the servo type doesn't conflict
                    if (this.m_hubNode.TryGetField((sFndCLIWrapper.ParameterKeys)(MotorConnectedParamKeyBase + (int)usage.Motor), "MotorModelType", out var motorModelTypeParam)
                        && !(motorModelTypeParam is null)
                        && motorModelTypeParam.Value == 0
                        && config != IoPointConfig.Unknown
                        && config != IoPointConfig.DigitalIn
                        && config != IoPointConfig.DigitalInInvert)
                    {
                        serverErrorRevert = true;
                        serverRevertUsages.Add(usage);
                        string usageStr = usage.Field.Key;
                        motorsStr += $"\n - Motor {(int)usage.Motor}'s {usageStr}";

                        serverErrorRevert &= usage.Field.WriteAccess;
                    }
                }
            }

            // No need to alert the user
            if (!serverErrorRevert)
            {
                // No matching usage was found, so the change goes ahead without a prompt.
                return true;
            }

            // Cancel is the default button. Choosing OK clears each collected field on the hub and
            // drops its usage before true is returned.
            var answer = MainWindowVM.ShowMessageBox(new Syraren.Utilities.MvvmToolKit.MessageBoxParamGroup(
                $"Configuration {config} is incompatible with the following uses of {ioPoint.Name}" + motorsStr
                + "\n\nWould you like to remove these uses?", $"Remove {ioPoint} Conflicts?", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel));

            if (answer == MessageBoxResult.OK)
            {
                foreach (var usage in serverRevertUsages)
                {
                    if (usage.Field.Key == "Home Switch")
                    {
                        // The field is sent its Not Configured value as a set request, which moves the
                        // motor's function off this point.
                        this.m_motorIoConfigs[(int)usage.Motor].HomeSwitch.ValueSetRequest((uint)ResetVariable.DefaultVariable);
                    }

                    if (usage.Field.Key == "Position Capture")
                    {
                        this.m_motorIoConfigs[(int)usage.Motor].PosnCapture.ValueSetRequest((uint)ResetVariable.DefaultVariable);
                    }

                    // Removing the usage also drops its conflict entries and raises both conflict
                    // events.
                    this.TryRemoveUsage(ioPoint.Name, usage);
                }
            }

            // Only Cancel blocks the mode change.
            return (answer != MessageBoxResult.Cancel);
        }

        /// <summary>
        /// Re-checks every usage on a point after its mode changes and moves each one into or out
        /// of both conflict maps. The point's entry is keyed by IoPointUsage and the motor's by
        /// MotorUsage, which is the point plus the field. For example, a point switched to Digital
        /// Out while it holds a home switch usage gets a config conflict added to both maps, and
        /// both events fire.
        /// </summary>
        private void IoPointConfig_ValueChanged(object sender, EventArgs args)
        {
            // Get the sender
            if (!(sender is IIoPointVM ioPoint))
            {
                return;
            }

            // Update all conflicts associated with this point
            foreach (var usage in this.m_ioPointUsageMap[ioPoint.Name])
            {
                // CheckForConflicts may also update other motors' brake entries on this point and
                // raise events of its own.
                var newConflicts = this.CheckForConflicts(ioPoint.Config, usage, ioPoint.Name);
                MotorUsage motorUsage = new MotorUsage { Point = ioPoint.Name, Field = usage.Field };

                if (!newConflicts.ConfigConflict && !newConflicts.BrakeConflict)
                {
                    // If we don't have a conflict with this point's configuration
                    // This usage is no longer listed as a conflict by the point
                    this.m_ioPointConflictMap[ioPoint.Name].Remove(usage);

                    // Also, this motor's configuration will no longer appear as a conflict
                    this.m_motorConflictMap[usage.Motor].Remove(motorUsage);
                }
                else if (!this.m_ioPointConflictMap[ioPoint.Name].ContainsKey(usage))
                {
                    // The stored key is a new usage with the same motor and field, not the list's
                    // instance.
                    IoPointUsage newUsage = new IoPointUsage { Motor = usage.Motor, Field = usage.Field };
                    this.m_ioPointConflictMap[ioPoint.Name].Add(newUsage, newConflicts);
                    this.m_motorConflictMap[usage.Motor].Add(motorUsage, newConflicts);
                }
                else
                {
                    this.m_ioPointConflictMap[ioPoint.Name][usage] = newConflicts;
                    this.m_motorConflictMap[usage.Motor][motorUsage] = newConflicts;
                }

                // Trigger our events
                this.m_ioPointConflictsChanged.Invoke(this, ioPoint.Name);
                // Both events fire once for each usage, even when its flags did not change.
                this.m_motorConflictsChanged.Invoke(this, usage.Motor);
            }
        }

        /// <summary>
        /// A helper function to standardize the way the configuration conflicts are determined.
        /// </summary>
        /// <param name="config">I/O point configuration</param>
        /// <param name="usage">Information about point usage</param>
        /// <returns>The configuration and brake conflicts found for this usage.</returns>
        internal IoConflicts CheckForConflicts(IoPointConfig config, IoPointUsage usage, IoPointName ioPoint)
        {
            // A brake output that shares the point with another motor's brake output gets a brake
            // conflict. As a side effect, each of those other usages gets BrakeConflict set in
            // both maps, keeping its existing ConfigConflict, and both events fire. For example,
            // if motors 0 and 1 both use OUT_A as a brake output, checking motor 1 marks motor 0's
            // entries and returns BrakeConflict true for motor 1, which the caller then stores.
            bool brakeConflict = false;

            if (usage.Field.Key == "Brake Output")
            {
                // Check for multi-assignment conflict
                foreach (var otherMotorUsage in this.m_ioPointUsageMap[ioPoint])
                {
                    if (usage.Motor != otherMotorUsage.Motor && usage.Field.Key == otherMotorUsage.Field.Key)
                    {
                        // Add brake conflict to model
                        IoConflicts newPointConflict = new IoConflicts { ConfigConflict = false, BrakeConflict = true };
                        if (this.m_ioPointConflictMap[ioPoint].ContainsKey(otherMotorUsage))
                        {
                            newPointConflict.ConfigConflict = this.m_ioPointConflictMap[ioPoint][otherMotorUsage].ConfigConflict;
                            this.m_ioPointConflictMap[ioPoint][otherMotorUsage] = newPointConflict;
                        }
                        else
                        {
                            this.m_ioPointConflictMap[ioPoint].Add(otherMotorUsage, newPointConflict);
                        }

                        // Add brake conflict to VM
                        MotorUsage newMotorConflictUsage = new MotorUsage { Point = ioPoint, Field = otherMotorUsage.Field };
                        IoConflicts newMotorConflict = new IoConflicts { ConfigConflict = false, BrakeConflict = true };
                        if (this.m_motorConflictMap[otherMotorUsage.Motor].ContainsKey(newMotorConflictUsage))
                        {
                            newMotorConflict.ConfigConflict = this.m_motorConflictMap[otherMotorUsage.Motor][newMotorConflictUsage].ConfigConflict;
                            this.m_motorConflictMap[otherMotorUsage.Motor][newMotorConflictUsage] = newMotorConflict;
                        }
                        else
                        {
                            this.m_motorConflictMap[otherMotorUsage.Motor].Add(newMotorConflictUsage, newMotorConflict);
                        }

                        // Notify events
                        this.m_ioPointConflictsChanged.Invoke(this, ioPoint);
                        this.m_motorConflictsChanged.Invoke(this, otherMotorUsage.Motor);
                        brakeConflict = true;
                    }
                }
            }

            // None never conflicts. Otherwise a brake output needs Digital Out or its inverse, and
            // every other field needs Digital In or its inverse; DigitalOut with a home switch
            // usage therefore gives true.
            bool configConflict = config != IoPointConfig.Unknown &&
                                  (usage.Field.Key == "Brake Output" ?
                                  (config != IoPointConfig.DigitalOut && config != IoPointConfig.DigitalOutInvert) :
                                  (config != IoPointConfig.DigitalIn && config != IoPointConfig.DigitalInInvert));

            return new IoConflicts { ConfigConflict = configConflict, BrakeConflict = brakeConflict };
        }

        /// <summary>
        /// The point that held this usage before is not known here, so the usage is first tried for
        /// removal on every point. It is then added at the point given by the sender's value, read
        /// as an index into m_ioPoints just as in PopulateUsageAndConflicts.
        /// </summary>
        private void MotorIoConfig_ValueChanged(object sender, ValueChangedEventArgs<IoPointUsage> args)
        {
            var senderParam = sender as IParamField;

            if (senderParam is null)
            {
                return;
            }

            for (int i = 0; i < this.m_ioPoints.Count; i++)
            {
                if (this.TryRemoveUsage(this.m_ioPoints[i].Name, args.NewValue))
                {
                    // This IO point got used somewhere else. Signal a change.
                    this.m_ioPointUsagesChanged.Invoke(this, this.m_ioPoints[i].Name);
                }
            }

            // Apparently, sometimes you can get large values for the sender's Value member
            // If this is the case, don't do anything. Invalid IO point.
            if (senderParam.Value >= this.m_ioPoints.Count)
            {
                return;
            }

            this.AddUsage(this.m_ioPoints[(int)senderParam.Value], args.NewValue);

            // Signal the change
            this.m_ioPointUsagesChanged.Invoke(this, this.m_ioPoints[(int)senderParam.Value].Name);
        }

        /// <summary>
        /// Returns false and changes nothing when the usage isn't on this point. Otherwise it drops
        /// the usage from the point's list and from both conflict maps.
        /// </summary>
        private bool TryRemoveUsage(IoPointName ioPoint, IoPointUsage usage)
        {
            // Removes this usage from both dictionaries
            if (!this.m_ioPointUsageMap[ioPoint].Remove(usage))
            {
                return false;
            }

            // We know this usage is in both. Just need to remove from both
            this.m_ioPointConflictMap[ioPoint].Remove(usage);
            this.m_motorConflictMap[usage.Motor].Remove(new MotorUsage { Point = ioPoint, Field = usage.Field });

            // We need to check if we need to remove other conflicts if this was a brake conflict
            if (usage.Field.Key == "Brake Output")
            {
                // If exactly one other motor's brake output is left on the point, it no longer
                // shares, so its entries are removed. With two or more left they still clash and
                // keep their entries.
                List<IoPointUsage> pointsWithConflicts = new List<IoPointUsage>();
                foreach (var otherUsage in this.m_ioPointUsageMap[ioPoint])
                {
                    if (usage.Motor != otherUsage.Motor && usage.Field.Key == otherUsage.Field.Key)
                    {
                        pointsWithConflicts.Add(otherUsage);
                    }
                }

                // This means that we just removed a conflict (there was only 1 left)
                if (pointsWithConflicts.Count == 1)
                {
                    // Remove conflict from point configuration
                    this.m_ioPointConflictMap[ioPoint].Remove(pointsWithConflicts[0]);

                    // Remove conflict from motors
                    this.m_motorConflictMap[pointsWithConflicts[0].Motor].Remove(new MotorUsage { Point = ioPoint, Field = pointsWithConflicts[0].Field });

                    // Notify
                    this.m_motorConflictsChanged.Invoke(this, pointsWithConflicts[0].Motor);
                }

                // Otherwise, there are no other conflicts
            }

            // Both events fire for the point and for the removed usage's motor on every successful
            // removal.
            this.m_ioPointConflictsChanged.Invoke(this, ioPoint);
            this.m_motorConflictsChanged.Invoke(this, usage.Motor);
            return true;
        }

        /// <summary>
        /// The usage is appended before the check, so CheckForConflicts sees it among the point's
        /// usages, though it skips usages of the same motor.
        /// </summary>
        private void AddUsage(IIoPointVM ioPoint, IoPointUsage usage)
        {
            // Add this usage to the usage map
            this.m_ioPointUsageMap[ioPoint.Name].Add(usage);

            // Check if there are any config conflicts
            var conflicts = this.CheckForConflicts(ioPoint.Config, usage, ioPoint.Name);

            // If so, add this instance to its conflict dictionary
            if (conflicts.ConfigConflict || conflicts.BrakeConflict)
            {
                // Add conflict to IO point
                if (this.m_ioPointConflictMap[ioPoint.Name].ContainsKey(usage))
                {
                    // An entry is stored in both maps only when a flag is set. A usage with no
                    // conflict adds no entry and raises no event.
                    this.m_ioPointConflictMap[ioPoint.Name][usage] = conflicts;
                }
                else
                {
                    this.m_ioPointConflictMap[ioPoint.Name].Add(usage, conflicts);
                }

                // Add conflict to motor configuration
                MotorUsage motorConflictUsage = new MotorUsage { Point = ioPoint.Name, Field = usage.Field };
                if (this.m_motorConflictMap[usage.Motor].ContainsKey(motorConflictUsage))
                {
                    this.m_motorConflictMap[usage.Motor][motorConflictUsage] = conflicts;
                }
                else
                {
                    this.m_motorConflictMap[usage.Motor].Add(motorConflictUsage, conflicts);
                }

                // Trigger our events
                this.m_ioPointConflictsChanged.Invoke(this, ioPoint.Name);
                this.m_motorConflictsChanged.Invoke(this, usage.Motor);
            }
        }

        /// <summary>
        /// Handlers are removed before each view model is disposed, so its events can't call back
        /// into maps that are being cleared. A second call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.m_disposed)
            {
                return;
            }

            if (disposing)
            {
                foreach (var vm in this.m_ioPoints)
                {
                    vm.ConfigChanged.RemoveHandler(this.IoPointConfig_ValueChanged);
                    vm.Dispose();
                }
                this.m_ioPoints.Clear();
                this.m_ioPointUsageMap.Clear();
                this.m_ioPointConflictMap.Clear();

                // Configurations
                foreach (IpMotorIoConfigVM vm in this.m_motorIoConfigs)
                {
                    vm.MotorConfigChanged.RemoveHandler(this.MotorIoConfig_ValueChanged);
                    vm.Dispose();
                }
                this.m_motorIoConfigs.Clear();
                this.m_motorConflictMap.Clear();

                // Events
                this.m_ioPointUsagesChanged.Dispose();
                this.m_ioPointConflictsChanged.Dispose();
                this.m_motorConflictsChanged.Dispose();
            }

            this.m_disposed = true;
        }


        #region IDisposable Support
        /// <summary>
        /// Read for each motor's connection and model type fields when usages are checked.
        /// </summary>
        private readonly IIpHubNode m_hubNode;
        private bool m_disposed = false;

        // I/O points
        private readonly IList<IIoPointVM> m_ioPoints = new List<IIoPointVM>();
        /// <summary>
        /// Point name to the motor fields assigned to it; every point in m_ioPoints has an entry.
        /// </summary>
        private readonly IDictionary<IoPointName, IList<IoPointUsage>> m_ioPointUsageMap = new Dictionary<IoPointName, IList<IoPointUsage>>();
        /// <summary>
        /// Point name to the conflict flags of that point's usages. It holds only entries with a
        /// flag set, and each entry is mirrored in m_motorConflictMap.
        /// </summary>
        private readonly IDictionary<IoPointName, IDictionary<IoPointUsage, IoConflicts>> m_ioPointConflictMap = new Dictionary<IoPointName, IDictionary<IoPointUsage, IoConflicts>>();

        // Motor I/O configurations
        private readonly IList<IpMotorIoConfigVM> m_motorIoConfigs = new List<IpMotorIoConfigVM>();
        /// <summary>
        /// The same conflicts seen from each motor, keyed by motor and then by point plus field.
        /// </summary>
        private readonly IDictionary<MotorNum, IDictionary<MotorUsage, IoConflicts>> m_motorConflictMap = new Dictionary<MotorNum, IDictionary<MotorUsage, IoConflicts>>();

        // Event management
        private readonly WeakEvent<IoPointName> m_ioPointUsagesChanged = new WeakEvent<IoPointName>();
        private readonly WeakEvent<IoPointName> m_ioPointConflictsChanged = new WeakEvent<IoPointName>();
        private readonly WeakEvent<MotorNum> m_motorConflictsChanged = new WeakEvent<MotorNum>();


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
