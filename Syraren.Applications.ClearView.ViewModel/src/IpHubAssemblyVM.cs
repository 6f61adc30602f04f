/*
 * Turns the hub's raw T2O and O2T assembly bytes into ordered lists of AssemblyEntry for display.
 * MakeDisplayItems walks the fixed entry tables in IpHubAssembly. For each entry it slices that
 * entry's Size bytes at a running offset and hands them to ParseAttribute. It then inserts extra
 * group entries at fixed list positions. The assembly report settings are taken from the
 * application settings at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// End-user view model for displaying/editing dynamic assembly IP addresses for a given node.
    /// </summary>
    public partial class IpHubAssemblyVM : ObservableObject, IRebindToActiveNode
    {
        private readonly IIpHubNode m_node;
        private bool m_disposed;

        /// <summary>
        /// Construct the instance and bind to the given node.
        /// </summary>
        /// <param name="node">Initially bound node.</param>
        /// <exception cref="ArgumentNullException">If parameter is not EtherNet/IP Hub node.</exception>
        public IpHubAssemblyVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.Settings) { }

        internal IpHubAssemblyVM(INode node, PersistentAppSettings settings)
        {
            // Any node that is not an IIpHubNode, null included, is rejected, so m_node is always
            // a hub.
            if (node is not IIpHubNode ipNode)
            {
                throw new ArgumentNullException(nameof(node));
            }

            AssemblyReportSettings = settings.AssemblyReportSettings;
            m_node = ipNode;
        }

        /// <summary>
        /// Construct a data structure that stores information about what each assembly item is, and its size.
        /// Item1 is the T2O assembly, Item2 is the O2T assembly.
        /// </summary>
        public (List<AssemblyEntry>, List<AssemblyEntry>) MakeDisplayItems()
        {
            var displayT2O = new List<AssemblyEntry>();
            var displayO2T = new List<AssemblyEntry>();

            // The assemblies are copied into arrays so they can be sliced as spans.
            var (t2oData, o2tData) = m_node.GetAssemblies();

            ReadOnlySpan<byte> t2oReadOnlySpan = t2oData.ToArray().AsSpan();
            ReadOnlySpan<byte> o2tReadOnlySpan = o2tData.ToArray().AsSpan();

            // Handle T2O.
            var bytesEatenT2O = 0;
            // T2O and O2T are parsed in separate try blocks. A failure in one clears only that
            // list and is logged, while the other list is still built.
            try
            {
                for (var i = 0; i < IpHubAssembly.AssemblyT2OEntries.Length; i++)
                {
                    // The check uses greater-than, so an offset equal to the length still
                    // proceeds. A slice that runs past the end throws ArgumentOutOfRangeException,
                    // which the catch turns into an empty T2O list rather than a partial one.
                    if (bytesEatenT2O > t2oReadOnlySpan.Length)
                    {
                        break;
                    }

                    var sizeT2O = IpHubAssembly.AssemblyT2OEntries[i].Size;
                    ParseAttribute(sizeT2O, t2oReadOnlySpan.Slice(bytesEatenT2O, sizeT2O), ref IpHubAssembly.AssemblyT2OEntries[i]);

                    /* 
                     * Increment for both non-nibbles and nibbles that are the MSBs.
                     * This is a hard-coded list for the way the assemblies work.
                     * When more features are added to this list, add them to the T2O enum
                     */
                    if (!IpHubAssembly.AssemblyT2OEntries[i].Nibble ||
                        (IpHubAssembly.AssemblyT2OEntries[i].Nibble && IpHubAssembly.AssemblyT2OEntries[i].NibbleUseMsb))
                    {
                        // Nibble entries share a byte. For example, a one-byte nibble pair at
                        // offset 4: the low entry parses byte 4 without advancing, and the MSB
                        // entry parses byte 4 again and moves the offset to 5. This assumes the
                        // low entry comes first.
                        bytesEatenT2O += sizeT2O;
                    }

                    displayT2O.Add(IpHubAssembly.AssemblyT2OEntries[i]);
                }
            }
            catch (Exception e)
            {
                // Both the exception message and any inner exception message are logged.
                TekLogger.LogError($"Error: T2O assembly from the hub was not parsed: {e.Message}; {e.InnerException?.Message}");
                displayT2O.Clear();
            }

            // Handle O2T.
            var bytesEatenO2T = 0;
            try
            {
                for (var i = 0; i < IpHubAssembly.AssemblyO2TEntries.Length; i++)
                {
                    if (bytesEatenO2T > o2tReadOnlySpan.Length)
                    {
                        break;
                    }

                    var sizeO2T = IpHubAssembly.AssemblyO2TEntries[i].Size;

                    ParseAttribute(sizeO2T, o2tReadOnlySpan.Slice(bytesEatenO2T, sizeO2T), ref IpHubAssembly.AssemblyO2TEntries[i]);

                    /* 
                     * Increment for both non-nibbles and nibbles that are the MSBs.
                     * This is a hard-coded list for the way the assemblies work.
                     * When more features are added to this list, add them to the O2T enum
                     */
                    if (!IpHubAssembly.AssemblyO2TEntries[i].Nibble ||
                        (IpHubAssembly.AssemblyO2TEntries[i].Nibble && IpHubAssembly.AssemblyO2TEntries[i].NibbleUseMsb))
                    {
                        bytesEatenO2T += sizeO2T;
                    }

                    displayO2T.Add(IpHubAssembly.AssemblyO2TEntries[i]);
                }
            }
            catch (Exception e)
            {
                TekLogger.LogError($"Error: O2T assembly from the hub was not parsed: {e.Message}; {e.InnerException?.Message}");
                displayO2T.Clear();
            }

            // Add the other groupings that are not part of the AssemblyO(2)TEntries.
            if (displayT2O.Count == IpHubAssembly.AssemblyT2OEntries.Length)
            {
                displayT2O.Insert(1, new AssemblyEntry() { Size = 13, Label = "x6La:I/O Config Read Only", IsInR = false });
                // These indices are positions in a list that grows with each insert, so each one
                // already counts the headers inserted before it. List.Insert throws when the index
                // exceeds the count, so these positions assume the whole table was parsed.
                displayT2O.Insert(17, new AssemblyEntry() { Size = 13, Label = "x6La:Analog Inputs", IsInR = false });
                displayT2O.Insert(31, new AssemblyEntry() { Size = 13, Label = "x6La:M0" });
                displayT2O.Insert(46, new AssemblyEntry() { Size = 13, Label = "x6La:M1" });
                displayT2O.Insert(61, new AssemblyEntry() { Size = 13, Label = "x6La:M2", IsIn2 = false });
                displayT2O.Insert(76, new AssemblyEntry() { Size = 13, Label = "x6La:M3", IsIn2 = false });
                displayT2O.Insert(91, new AssemblyEntry() { Size = 5, Label = "x6La:External Encoder", IsInR = false });
            }

            // The O2T group entries follow the same rule: each index counts earlier inserts and
            // assumes the full O2T table is present.
            if (displayO2T.Count == IpHubAssembly.AssemblyO2TEntries.Length)
            {
                displayO2T.Insert(1, new AssemblyEntry() { Size = 1, Label = "x6La:Analog Output", IsInR = false });
                displayO2T.Insert(3, new AssemblyEntry() { Size = 12, Label = "x6La:PWM Duty Cycles", IsInR = false });
                displayO2T.Insert(16, new AssemblyEntry() { Size = 10, Label = "x6La:M0" });
                displayO2T.Insert(28, new AssemblyEntry() { Size = 10, Label = "x6La:M1" });
                displayO2T.Insert(40, new AssemblyEntry() { Size = 10, Label = "x6La:M2", IsIn2 = false });
                displayO2T.Insert(52, new AssemblyEntry() { Size = 10, Label = "x6La:M3", IsIn2 = false });
                displayO2T.Insert(64, new AssemblyEntry() { Size = 1, Label = "x6La:Encoder", IsInR = false });
            }

            return (displayT2O, displayO2T);
        }

        /// <summary>
        /// Stores one entry's value from its slice of the assembly: the bytes are little-endian, and
        /// a nibble entry keeps only its half of the byte. A slice shorter than the entry's size
        /// throws, and the caller's catch then clears that direction's list.
        /// </summary>
        private static void ParseAttribute(int size, ReadOnlySpan<byte> data, ref AssemblyEntry entry)
        {
            if (data.Length < size)
            {
                throw new ArgumentException($"Assembly entry '{entry.Label}' needs {size} bytes, {data.Length} received.", nameof(data));
            }

            ulong value = 0;
            for (int b = Math.Min(size, sizeof(ulong)) - 1; b >= 0; b--)
            {
                value = (value << 8) | data[b];
            }

            if (entry.Nibble)
            {
                value = entry.NibbleUseMsb ? (value >> 4) & 0xF : value & 0xF;
            }

            entry.FieldVal = value;
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds> { cliNodeIds.NODEID_IP_HUB };

        /// <summary>
        /// Get the node that the view model is bound to.
        /// </summary>
        public IIpHubNode GetNode()
        {
            return m_node;
        }

        /// <summary>
        /// Assembly report settings are captured from the application settings object passed to the
        /// constructor.
        /// </summary>
        public ConfigReportSettings AssemblyReportSettings { get; }

        #region IDisposable

        /// <summary>
        /// Only the flag is set, because this class holds no subscriptions to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            m_disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
