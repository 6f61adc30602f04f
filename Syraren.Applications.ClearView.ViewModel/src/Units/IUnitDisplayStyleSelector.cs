/*
 * Holds the current unit display style as a UnitStyle of counts or RPM, which can be both read and
 * set. It exposes StyleChanged through an IWeakEvent so that listeners learn when the style
 * switches.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Units {
    public interface IUnitDisplayStyleSelector {
        public IWeakEvent<EventArgs> StyleChanged { get; }

        public UnitStyle CurrentStyle { get; set; }

        /// <summary>
        /// A string that contains the unit styles available and which is currently in use.  For viewer
        /// context.
        /// </summary>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
        public string OptionString { get; }
    }
}
