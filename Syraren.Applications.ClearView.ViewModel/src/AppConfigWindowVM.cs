/*
 * Builds, for one node, the list of field view models that a window binds to. It reads the
 * bit-field parameter stored under kParamAppConfigSelect, keeps only the fields marked visible,
 * and wraps each one through FieldVMFactory. The list is filled once in the constructor and is
 * never changed afterwards. If the node lacks that parameter, the list stays empty instead of the
 * constructor failing. Disposing this view model disposes every field view model it created, so
 * whoever owns the window must call Dispose when the window closes.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// <para>Implements the <see cref="IDisposable"/> interface for restoring unmanaged resources.</para>
    /// <para>Inherits from <see cref="IRebindToActiveNode"/> for node updating.</para>
    /// </summary>
    public class AppConfigWindowVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// <para>Implements the Dispose Pattern</para>
        /// <para>Flag to prevent multiple Dispose() calls. Set to true after disposal is finished.</para>
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="AppConfigWindowVM"/> class.</para>
        /// <para>Overload that uses the <see cref="ClearView.Instance"/> to get the <see cref="INetwork"/> tree.</para>
        /// </summary>
        public AppConfigWindowVM() : this(ClearView.Instance.NetworkTree.ActiveNode)
        {
        }

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="AppConfigWindowVM"/> class.</para>
        /// <para>Generates the collection of <see cref="BitFieldParam"/> defined in key 0xAB.</para>
        /// </summary>
        /// <param name="node">The <see cref="INode"/> that contains most parameters</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is null!</exception>
        public AppConfigWindowVM(INode node)
        {
            // The parameterless constructor passes the active node straight through, so this check
            // is what reports a missing active node instead of a failure inside
            // TryGetBitFieldParam.
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Populate the 'AppConfigFlds' collection with the 'AppConfig' fields
            AppConfigFlds = new List<IFieldVM>();
            // A node without the application-configuration parameter is not an error:
            // TryGetBitFieldParam returns false and AppConfigFlds stays empty.
            if (node.TryGetBitFieldParam(
                ParameterKeys.ConfigApp, out IBitFieldParam appConfig))
            {
                // AppConfigFlds keeps the same order in which GetAllFields returns the fields.
                foreach (var appCfgFld in appConfig.GetAllFields())
                {
                    // Hidden fields get no view model at all, so they are never created or
                    // disposed here. For example, three fields with one hidden yield two entries.
                    if (appCfgFld.Visible)
                    {
                        // Every view model added here is owned by this instance and is released in
                        // Dispose.
                        AppConfigFlds.Add(FieldVMFactory.Instance.Create(appCfgFld));
                    }
                }
            }
        }

        /// <summary>
        /// Implements the allow node list for a status item view (all supported motors).
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

        /// <summary>
        /// Gets the collection of fields that visibility should be bound to
        /// </summary>
        public IList<IFieldVM> AppConfigFlds { get; }

        #region IDisposable Pattern

        /// <summary>
        /// <para>Protected implementation of Dispose pattern.</para>
        /// <para>Releases any unmanaged resources held by this class.</para>
        /// </summary>
        /// <param name="disposing">
        /// <para>Set to <see cref="true"/> to free both managed and unmanaged resources;
        /// otherwise, if <see cref="false"/>, only frees unmanaged resources.</para>
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls harmless; without it, each field view model
            // would be disposed again on every call.
            if (!m_disposed)
            {
                // Further dispose of managed resources.
                if (disposing)
                {
                    foreach (var fld in AppConfigFlds)
                    {
                        // Each field view model came from FieldVMFactory in the constructor, so
                        // this loop releases exactly what the constructor created.
                        fld.Dispose();
                    }
                }

                // Set object state to Disposed.
                m_disposed = true;
            }
        }

        /// <summary>
        /// <para>Releases all the unmanaged resources used by this instance.</para>
        /// <para>This method signals to the runtime that it does not need to call the
        /// <see cref="AppConfigWindowVM"/>'s destructor (Finalize), because this method
        /// cleaned up all resource, making this instance greatly more efficient.</para>
        /// <para>Note that C# calls this method the destructor.</para>
        /// </summary>
        public void Dispose()
        {
            // Call the 'real' method to dispose both managed and unmanaged resources.
            Dispose(true);

            // Remove 'this' instance from the Finalization Queue, allowing GC to make
            // this object more efficient.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
