/*
 * Holds a node parameter's descriptive data as plain managed fields: number, key, units, write
 * access level, group, type, size, storage flag, sign handling, base range and milestone. No
 * native pointer is held here, so disposal only chooses between managed and unmanaged cleanup
 * methods.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
using static sFnd.Globals;
using static sFnd.Dialogs;
using static sFndCLIWrapper.StringTranslations;

namespace sFndCLIWrapper
{
    /// <summary>
    /// Information about a node parameter.
    /// </summary>
    public partial class cliParamInfo:
        cliIParamInfo
    {
        ushort m_paramNum;
        string m_paramKey;
        double m_scaleFromBase;
        cliUnitTypes m_units;
        /// <summary>
        /// This field uses the same four-step cliNodeAccessLevel scale that cliNodeAccessInfo
        /// decodes from the network status word.
        /// </summary>
        cliNodeAccessLevel m_writeAccessLevel;
        ParameterKeys m_key;
        ParamGroups m_paramGroup;
        ParamTypes m_paramType;
        /// <summary>
        /// Stored as a 16-bit count, so sizes above 65535 cannot be represented.
        /// </summary>
        ushort m_size;
        bool m_nvm;
        cliParamValueTypes m_type;
        cliSignTypes m_signExtend;
        double m_baseMinValue;
        double m_baseMaxValue;
        bool m_useBaseMinMax;
        Milestones m_milestone;

        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// Passing true gives managed cleanup only; false gives unmanaged cleanup only.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                DisposeAllManagedReferences();
            }
            else
            {
                DisposeAllUnManagedReferences();
            }
        }

        /// <summary>Cleans up all resources associated with this object.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    };
}
