/*
 * Keeps the home-sensor polarity flag (0 or 1) and the drive's homing-method parameter in step, in
 * both directions. When the homing method changes to one of the four home-sensor methods, the flag
 * is set to match its high or low variant. When the flag changes, a High method is swapped for its
 * Low twin (or the reverse) with the same direction. Each handler only writes a value that already
 * agrees with the other side. The Value setter raises nothing for an unchanged value, so the
 * feedback stops after one round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class IpHomeSensorInverted : ParamApplication<uint>
    {
        public IpHomeSensorInverted(IParameterTable ipParams)
            : base(ParameterKeys.uHomeSensorInverted, 4, cliUnitTypes.NO_UNIT, ParamGroups.Null, "IpHomeSensorInverted")
        {
            // The starting value is 0, set through ValueInitialize, which skips the write-access
            // check and the bounds.
            ValueInitialize(0);

            MinValue = 0;
            MaxValue = 1;

            // Setup watchers
            ipParams.TryGetParam(ParameterKeys.iHomingMethod, out m_homingMethod);
            m_homingMethod?.ValueChanged.AddHandler(HomingMethod_ValueChanged);
            // Syncs the flag to the current homing method before this object's own ValueChanged
            // handler is attached, so this first sync never writes back to the homing method.
            HomingMethod_ValueChanged(this, EventArgs.Empty);

            ValueChanged.AddHandler(HomeSensorInverted_ValueChanged);
        }

        public IpHomeSensorInverted(IEnumerable<INodeParameterBase> parameters)
            : base(ParameterKeys.uHomeSensorInverted, 4, cliUnitTypes.NO_UNIT, ParamGroups.Null, "IpHomeSensorInverted")
        {
            ValueInitialize(0);

            MinValue = 0;
            MaxValue = 1;

            // FirstOrDefault yields null when the key is absent, which the cast passes through; a
            // parameter of another type makes the cast throw InvalidCastException.
            m_homingMethod = (IParameter<int>)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.iHomingMethod);
            m_homingMethod?.ValueChanged.AddHandler(HomingMethod_ValueChanged);
            HomingMethod_ValueChanged(this, EventArgs.Empty);

            ValueChanged.AddHandler(HomeSensorInverted_ValueChanged);
        }

        ~IpHomeSensorInverted()
        {
            m_homingMethod?.ValueChanged.RemoveHandler(HomingMethod_ValueChanged);
            ValueChanged.RemoveHandler(HomeSensorInverted_ValueChanged);
        }

        private readonly IParameter<int> m_homingMethod;

        private void HomingMethod_ValueChanged(object sender, EventArgs args)
        {
            if (m_homingMethod == null) return;

            switch ((SupportedEcHomingMethods)m_homingMethod.Value)
            {
                // Homing methods that do not use a home sensor leave the flag as it is.
                default:
                    return;
                // High variants mean a non-inverted sensor, so the flag becomes 0.
                case SupportedEcHomingMethods.HomeSensorPosHigh:
                case SupportedEcHomingMethods.HomeSensorNegHigh:
                    ValueSetRequest(0);
                    break;
                case SupportedEcHomingMethods.HomeSensorNegLow:
                case SupportedEcHomingMethods.HomeSensorPosLow:
                    ValueSetRequest(1);
                    break;
            }
        }

        private void HomeSensorInverted_ValueChanged(object sender, ValueChangedEventArgs<byte[]> args)
        {
            if (m_homingMethod == null) return;

            // Example: with the method at HomeSensorPosHigh, setting the flag to 1 requests
            // HomeSensorPosLow, whose handler then requests 1 again, which is already stored and
            // raises nothing.
            if (Value == 1)
            {
                if (m_homingMethod.Value == (int)SupportedEcHomingMethods.HomeSensorNegHigh)
                {
                    m_homingMethod.ValueSetRequest((int)SupportedEcHomingMethods.HomeSensorNegLow);
                    return;
                }
                if (m_homingMethod.Value == (int)SupportedEcHomingMethods.HomeSensorPosHigh)
                {
                    m_homingMethod.ValueSetRequest((int)SupportedEcHomingMethods.HomeSensorPosLow);
                    return;
                }
            }
            else
            {
                if (m_homingMethod.Value == (int)SupportedEcHomingMethods.HomeSensorNegLow)
                {
                    m_homingMethod.ValueSetRequest((int)SupportedEcHomingMethods.HomeSensorNegHigh);
                    return;
                }
                if (m_homingMethod.Value == (int)SupportedEcHomingMethods.HomeSensorPosLow)
                {
                    m_homingMethod.ValueSetRequest((int)SupportedEcHomingMethods.HomeSensorPosHigh);
                }
            }
        }
    }
}
