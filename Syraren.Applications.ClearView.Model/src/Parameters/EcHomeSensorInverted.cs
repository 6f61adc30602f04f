/*
 * Keeps a 0/1 home-sensor-inverted flag and the homing method parameter in step in both
 * directions. When the method changes, the flag follows the group the method belongs to. When the
 * flag changes, the method is swapped within the pairs 21/20 and 19/22. The constructor seeds the
 * flag and subscribes both handlers, and the finalizer removes them.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class EcHomeSensorInverted : ParamApplication<uint>
    {
        private readonly IParameter<double>? m_homingMethod;
        public EcHomeSensorInverted(IList<IEcParameterBase> ecParams) : base(ParameterKeys.uHomeSensorInverted, 4, cliUnitTypes.NO_UNIT, ParamGroups.DriveInfo, "HomeSensorInverted", true)
        {
            ValueInitialize(0);
            MinValue = 0;
            MaxValue = 1;
            // If no parameter has this index and subindex, both handlers do nothing and the flag
            // stays 0.
            m_homingMethod = (IParameter<double>?)ecParams.FirstOrDefault(param => param.Index == 0x6098 && param.SubIndex == 0);
            m_homingMethod?.ValueChanged.AddHandler(HomingMethod_ValueChanged);
            // This runs once directly so the flag matches the current method. It runs before the
            // flag's own handler is added on the next line, so this first set cannot push a change
            // back into the method.
            HomingMethod_ValueChanged(this, EventArgs.Empty);
            ValueChanged.AddHandler(HomeSensorInverted_ValueChanged);
        }
        ~EcHomeSensorInverted()
        {
            m_homingMethod?.ValueChanged.RemoveHandler(HomingMethod_ValueChanged);
            ValueChanged.RemoveHandler(HomeSensorInverted_ValueChanged);
        }
        private void HomingMethod_ValueChanged(object sender, EventArgs args)
        {
            if (m_homingMethod != null)
            {
                // The double value is truncated to int before the enum cast; methods outside these
                // four cases leave the flag unchanged.
                switch ((SupportedEcHomingMethods)(int)m_homingMethod.Value)
                {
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
        }
        private void HomeSensorInverted_ValueChanged(object sender, ValueChangedEventArgs<byte[]> args)
        {
            if (m_homingMethod != null)
            {
                // Setting the flag to 1 turns method 21 into 20 and 19 into 22; setting it to 0
                // turns 20 into 21 and 22 into 19. Any other method is left alone.
                if (Value == 1)
                {
                    if ((int)m_homingMethod.Value == (int)SupportedEcHomingMethods.HomeSensorNegHigh)
                    {
                        m_homingMethod.ValueSetRequest((int)SupportedEcHomingMethods.HomeSensorNegLow);
                    }
                    else if ((int)m_homingMethod.Value == (int)SupportedEcHomingMethods.HomeSensorPosHigh)
                    {
                        m_homingMethod.ValueSetRequest((int)SupportedEcHomingMethods.HomeSensorPosLow);
                    }
                }
                else
                {
                    if ((int)m_homingMethod.Value == (int)SupportedEcHomingMethods.HomeSensorNegLow)
                    {
                        m_homingMethod.ValueSetRequest((int)SupportedEcHomingMethods.HomeSensorNegHigh);
                    }
                    else if ((int)m_homingMethod.Value == (int)SupportedEcHomingMethods.HomeSensorPosLow)
                    {
                        m_homingMethod.ValueSetRequest((int)SupportedEcHomingMethods.HomeSensorPosHigh);
                    }
                }
            }
        }
    }
}
