/*
 * Holds a node parameter's descriptive data, copied from what the node reports, as plain managed
 * fields: number, key, units, write access level, group, type (with the real-time attribute),
 * size, storage flag, sign handling, base range and milestone. No native pointer is held here,
 * so disposal only chooses between managed and unmanaged cleanup methods.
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

        /// <summary>
        /// Describes one parameter of the node from what the node reports about it: value type,
        /// sign, size, unit, group, write access level, scale and base range. Read-only
        /// parameters can be written only at factory level; real-time ones change on the node by
        /// themselves.
        /// </summary>
        internal unsafe cliParamInfo(ushort paramNum, ParamDesc* desc, bool readOnly, bool isVolatile, bool realTime)
        {
            m_paramNum = paramNum;
            m_key = (ParameterKeys)paramNum;
            m_paramKey = m_key.ToString();
            m_scaleFromBase = desc->Scale;
            m_units = (cliUnitTypes)desc->Units;
            m_writeAccessLevel = readOnly ? cliNodeAccessLevel.FACTORY : (cliNodeAccessLevel)desc->WriteAccess;
            m_paramGroup = (ParamGroups)desc->Group;
            m_paramType = (readOnly ? ParamTypes.ReadOnly : isVolatile ? ParamTypes.Volatile : ParamTypes.NonVolatile)
                | (realTime ? ParamTypes.RealTime : ParamTypes.None);
            m_size = desc->Size;
            m_nvm = !isVolatile;
            m_type = (cliParamValueTypes)desc->ValueType;
            m_signExtend = (cliSignTypes)desc->Sign;
            m_baseMinValue = desc->Min;
            m_baseMaxValue = desc->Max;
            m_useBaseMinMax = desc->UseMinMax != 0;
            m_milestone = Milestones.AllVersions;
            m_disposeLock = new object();
        }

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
        public virtual double BaseMaxValue
        {
            get { return m_baseMaxValue; }
        }

        public virtual double BaseMinValue
        {
            get { return m_baseMinValue; }
        }

        public virtual ParameterKeys Key
        {
            get { return m_key; }
        }

        public virtual Milestones Milestone
        {
            get { return m_milestone; }
        }

        public virtual bool NonVolatile
        {
            get { return m_nvm; }
        }

        public virtual ParamGroups ParamGroup
        {
            get { return m_paramGroup; }
        }

        public virtual string ParamKey
        {
            get { return m_paramKey; }
        }

        public virtual ushort ParamNum
        {
            get { return m_paramNum; }
        }

        public virtual ParamTypes ParamType
        {
            get { return m_paramType; }
        }

        public virtual cliParamValueTypes ParamValueType
        {
            get { return m_type; }
        }

        public virtual double ScaleFromBase
        {
            get { return m_scaleFromBase; }
        }

        public virtual cliSignTypes SignExtend
        {
            get { return m_signExtend; }
        }

        public virtual uint Size
        {
            get { return m_size; }
        }

        public virtual cliUnitTypes UnitType
        {
            get { return m_units; }
        }

        public virtual bool UseBaseMinMax
        {
            get { return m_useBaseMinMax; }
        }

        public virtual cliNodeAccessLevel WriteAccessLevel
        {
            get { return m_writeAccessLevel; }
        }
        /// <summary>Marks the wrapper disposed; the native object belongs to the library.</summary>
        private void DisposeAllManagedReferences()
        {
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DisposeAllUnManagedReferences()
        {
        }
    };
}
