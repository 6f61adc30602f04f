/*
 * Converts a parameter's numeric value between the unit it is stored in and the unit the user has
 * chosen for display, and tells listeners when that conversion changes. The display unit is not
 * stored. It is looked up from the display style on every call. The conversion may also depend on
 * the value of a linked parameter, and that value is cached when the object is built and re-cached
 * whenever the linked parameter changes. A style change or a linked-value change both end in the
 * same notification, so a view model can re-convert what it shows. All arithmetic runs in double,
 * and the result is converted back to T.
 */
using System;
using System.Text;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.Units;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.WeakEvents;

using sFndCLIWrapper;


namespace Syraren.Applications.ClearView.ViewModel.Units.Conversion
{
    /// <summary>
    /// A class used to convert values between unit systems. Encapsulates unit system 
    /// conversion.
    /// </summary>
    /// <typeparam name="T">
    /// The numeric type that this UnitConverter is intended to convert between.
    /// </typeparam>
    internal class UnitConverter<T> : IUnitConverter<T> where T : IConvertible
    {
        /// <summary>
        /// Constructs an object used to convert between the unit type used for display in the application
        /// and the unit that represents the value with which the owning ParameterVM is associated.
        /// </summary>
        /// <param name="linkedParam">
        /// An IParameter of type int or double that will be used with the parameterUnit followed by the 
        /// displayAppUnit to convert from the parameter's stored value to the unit type in which 
        /// the parameter will be displayed in the application. E.g. if the conversion unit is
        /// distance and we're modifying the PositionActual parameter, the converted value cannot
        /// be determined without knowing units per count.
        /// </param>
        /// <param name="parameterUnit">
        /// The source unit for the value that the owning ParameterVM is associated with.
        /// </param>
        /// <param name="displayStyle">
        /// The UnitDisplayStyle that effectively define the target unit that the value should
        /// currently be displayed and hence converted to.
        /// </param>
        public UnitConverter(IParameterBase linkedParam, IUnit parameterUnit, IUnitDisplayStyle displayStyle)
        {
            m_additionalParam = linkedParam;
            m_parameterUnit = parameterUnit;
            m_displayStyle = displayStyle;

            // Listen to the source unit for events telling us that our conversion has changed.
            m_displayStyle.StyleChanged.AddHandler(this.Display_StyleChanged);


            // Check if the additional parameter is a double or int.
            if (m_additionalParam != null)
            {
                // The linked parameter is tried as double, then int, then uint. The first match
                // caches its current value and subscribes its own change handler, and the early
                // return skips the other casts. A null linked parameter skips all three, so the
                // cached value stays null, and that null is what both conversions then pass to the
                // unit.
                IParameter<double>? doubleParameter = m_additionalParam as IParameter<double>;

                if (doubleParameter != null)
                {
                    // Record the value, and listen for changes.
                    m_additionalParamValue = doubleParameter.Value;
                    doubleParameter.ValueChanged.AddHandler(this.Double_ValueChanged);

                    return;
                }

                IParameter<int>? intParameter = m_additionalParam as IParameter<int>;

                if (intParameter != null)
                {
                    // Record the value, and listen for changes.
                    m_additionalParamValue = intParameter.Value;
                    intParameter.ValueChanged.AddHandler(this.Int_ValueChanged);

                    return;
                }

                IParameter<uint>? uintParameter = m_additionalParam as IParameter<uint>;

                if (uintParameter != null)
                {
                    // Record the value, and listen for changes.
                    m_additionalParamValue = uintParameter.Value;
                    uintParameter.ValueChanged.AddHandler(this.Uint_ValueChanged);

                    return;
                }

                // Any other IParameter value type ends construction here with ArgumentException.
                throw new System.ArgumentException("Unsupported value type. Conversion is supported for doubles, ints, and uints");
            }
        }


        /// <summary>
        /// Allow the additional parameter to be garbage collected if the owning ParameterVM is also
        /// unreferenced
        /// </summary>
        ~UnitConverter()
        {
            // Check if the additional parameter is a double or int.
            var doubleParameter = m_additionalParam as IParameter<double>;
            // The finalizer tests the linked parameter in the same double, int, uint order as the
            // constructor, so it removes only the handler that was added. A null linked parameter
            // matches none of the casts and removes nothing.
            if (doubleParameter != null)
            {
                // Stop listening for value changes.
                doubleParameter.ValueChanged.RemoveHandler(Double_ValueChanged);
            }
            else
            {
                var intParameter = m_additionalParam as IParameter<int>;
                if (intParameter != null)
                {
                    // Stop listening for value changes.
                    intParameter.ValueChanged.RemoveHandler(Int_ValueChanged);
                }
                else
                {
                    var uintParameter = m_additionalParam as IParameter<uint>;
                    if (uintParameter != null)
                    {
                        // Stop listening for value changes.
                        uintParameter.ValueChanged.RemoveHandler(Uint_ValueChanged);
                    }
                }
            }

            // The outgoing event is disposed last, after the linked parameter has stopped calling
            // into this object.
            m_unitConversionChanged.Dispose();
        }

        /// <summary>
        /// An event that informs listening clients that the value conversion between 
        /// parameter and application unit has changed.
        /// </summary>
        public IWeakEvent<EventArgs> UnitConversionChanged => this.m_unitConversionChanged;

        /// <summary>
        /// Event handler for when the display style changes.
        /// </summary>
        private void Display_StyleChanged(Object? sender, EventArgs? e)
        {
            // Just notify our listeners that this unit conversion has changed.
            OnUnitConversionChanged();
        }

        /// <summary>
        /// Event handler for when a double changes.
        /// </summary>
        private void Double_ValueChanged(Object? sender, EventArgs? e)
        {
            // The cache is refreshed before listeners are told. A listener that converts again
            // inside its handler therefore already uses the new value, without reading the
            // parameter itself.
            var doubleParameter = m_additionalParam as IParameter<double>;
            if (doubleParameter != null)
            {
                m_additionalParamValue = doubleParameter.Value;
            }
            else
            {
                throw new System.ArgumentException("Unsupported type. Conversion is supported for doubles and ints.");
            }

            // Just notify our listeners that this unit conversion has changed.
            OnUnitConversionChanged();
        }

        /// <summary>
        /// Works the same as Double_ValueChanged for an int linked parameter; the int widens
        /// exactly into the double cache.
        /// </summary>
        private void Int_ValueChanged(Object? sender, EventArgs? e)
        {
            var intParameter = m_additionalParam as IParameter<int>;
            if (intParameter != null)
            {
                m_additionalParamValue = intParameter.Value;
            }
            else
            {
                throw new System.ArgumentException("Unsupported type. Conversion is supported for doubles and ints.");
            }

            // Just notify our listeners that this unit conversion has changed.
            OnUnitConversionChanged();
        }

        /// <summary>
        /// Works the same as Double_ValueChanged for a uint linked parameter; every uint value fits
        /// exactly in the double cache.
        /// </summary>
        private void Uint_ValueChanged(Object? sender, EventArgs? e)
        {
            var uintParameter = m_additionalParam as IParameter<uint>;
            if (uintParameter != null)
            {
                m_additionalParamValue = uintParameter.Value;
            }
            else
            {
                throw new System.ArgumentException("Unsupported type. Conversion is supported for doubles and ints.");
            }

            // Just notify our listeners that this unit conversion has changed.
            OnUnitConversionChanged();
        }

        /// <summary>
        /// Helper property to simplify fetching the selected application unit from the display
        /// information.
        /// </summary>
        private IUnit AppUnit
        {
            get
            {
                // The style is asked for its selected unit for the runtime type of the parameter
                // unit on every access. That is why a style change needs no state refreshed here,
                // only a notification. If the style has no selection for that unit type, the out
                // value is null and the getter throws ArgumentNullException.
                m_displayStyle.TryLookupSelectedUnit(m_parameterUnit.GetType(), out IUnit? unit);
                return unit ?? throw new ArgumentNullException("No unit found for " + m_parameterUnit.GetType().Name + "!");
            }
        }

        /// <summary>
        /// Inform our listeners that this unit conversion has changed.
        /// </summary>
        private void OnUnitConversionChanged()
        {
            // Just notify our listeners that this unit conversion has changed.
            m_unitConversionChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Convert a value from the unit used by original source representation to the application display unit.
        /// </summary>
        /// <param name="value">
        /// The value to convert.
        /// </param>
        /// <returns>
        /// The value after conversion.
        /// </returns>
        public T ToAppUnits(T value)
        {
            // The value is widened to double with the current culture, converted from the
            // parameter unit into the display unit together with the cached linked value, and
            // changed back to T. For T of int, Convert.ChangeType rounds to the nearest integer
            // with ties going to even, so 2.5 becomes 2 and 3.5 becomes 4. A result outside the
            // range of T throws OverflowException.
            return (T)Convert.ChangeType(m_parameterUnit.Convert(AppUnit, Convert.ToDouble(value, System.Globalization.CultureInfo.CurrentCulture), m_additionalParamValue), typeof(T), System.Globalization.CultureInfo.CurrentCulture);
        }


        /// <summary>
        /// Convert a value from the application unit back to the unit that the original source representation uses.
        /// </summary>
        /// <returns>
        /// The value after conversion.
        /// </returns>
        public T ToParamUnits(T value)
        {
            // This is the reverse path: the display unit converts into the parameter unit using
            // the same cached linked value. It has the same rounding and overflow behaviour as
            // ToAppUnits when T is an integer type.
            return (T)Convert.ChangeType(AppUnit.Convert(m_parameterUnit, Convert.ToDouble(value, System.Globalization.CultureInfo.CurrentCulture), m_additionalParamValue), typeof(T), System.Globalization.CultureInfo.CurrentCulture);
        }


        /// <summary>
        /// An internally created WeakEvent that is used to notify listening clients to our conversion.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_unitConversionChanged = new WeakEvent<EventArgs>();

        /// <summary>
        /// The unit used by the original source representation.
        /// </summary>
        private readonly IUnit m_parameterUnit;

        /// <summary>
        /// The additional parameter needed to perform the conversion. Though it is possible
        /// that this parameter is null at the time we are constructed, most likely it
        /// will be non-null. This being non-null allows for more precise conversion between
        /// the two unit types "IE Speed in Revolutions-per-second to Meters-per-second". This
        /// conversion would be very difficult without knowledge of the encoder counts.
        /// </summary>
        private readonly IParameterBase? m_additionalParam;


        /// <summary>
        /// a record of the additional parameter value so as to avoid deadlocking operations when
        /// converting units within a value changed handler.
        /// </summary>
        private double? m_additionalParamValue;


        /// <summary>
        /// A reference to the source unit used to select the style for unit conversion.
        /// </summary>
        private readonly IUnitDisplayStyle m_displayStyle;
    }
}
