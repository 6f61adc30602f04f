/*
 * Holds motion-generator and stimulus settings as observable properties, so bound views are
 * notified when a setting changes. Each setter goes through SetProperty with its own property
 * name, while ApplyDefaults writes the backing fields directly. The constructor calls
 * ApplyDefaults, which sets the motion type to SingleProfiled, every numeric setting to NaN and
 * the loaded tuning set to a new empty dictionary. In-place edits to that nested dictionary never
 * pass through its setter, so NotifyLoadedTuningSetChanged exists to announce them explicitly.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class PersistedMotionSettings : ObservableObject, ISerializable
    {
        /// <summary>
        /// Distance, velocity, acceleration and dwell for the profiled motion generator; all four
        /// start as NaN.
        /// </summary>
        private double          m_motionGenProfiledDistance;
        private double          m_motionGenProfiledVelocity;
        private double          m_motionGenProfiledAcceleration;
        private double          m_motionGenDwell;
        /// <summary>
        /// Amplitude and period pairs for velocity, position and torque stimulus; all six start as
        /// NaN.
        /// </summary>
        private double          m_stimGenVelAmplitude;
        private double          m_stimGenVelPeriod;
        private double          m_stimGenPosnAmplitude;
        private double          m_stimGenPosnPeriod;
        private double          m_stimGenTrqAmplitude;
        private double          m_stimGenTrqPeriod;

        /// <summary>
        /// Selected motion-generator mode; ApplyDefaults resets it to SingleProfiled.
        /// </summary>
        private MotionTypes     m_motionGenType;

        /// <summary>
        /// Maps an int key to an inner map of int to string; ApplyDefaults replaces it with a fresh
        /// empty instance rather than clearing the old one.
        /// </summary>
        private IDictionary<int, IDictionary<int, string>>  m_loadedTuneSet;
        

        //------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------

        public PersistedMotionSettings()
        {
            // Runs before any property can be read, so a new instance never exposes a null tuning
            // set.
            ApplyDefaults();
        }

        //------------------------------------------------------------------------
        // Methods
        //------------------------------------------------------------------------

        [MemberNotNull(nameof(m_loadedTuneSet))]
        [MemberNotNull(nameof(m_motionGenProfiledDistance))]
        [MemberNotNull(nameof(m_motionGenProfiledVelocity))]
        [MemberNotNull(nameof(m_motionGenProfiledAcceleration))]
        [MemberNotNull(nameof(m_motionGenDwell))]
        [MemberNotNull(nameof(m_stimGenVelAmplitude))]
        [MemberNotNull(nameof(m_stimGenVelPeriod))]
        [MemberNotNull(nameof(m_stimGenPosnAmplitude))]
        [MemberNotNull(nameof(m_stimGenPosnPeriod))]
        [MemberNotNull(nameof(m_stimGenTrqAmplitude))]
        [MemberNotNull(nameof(m_stimGenTrqPeriod))]
        public void ApplyDefaults()
        {
            // A new dictionary is allocated on each call, so any caller still holding the previous
            // LoadedTuneSet keeps its old contents untouched.
            m_loadedTuneSet                     = new Dictionary<int, IDictionary<int, string>>();

            // Fields are assigned directly and bypass SetProperty, so calling ApplyDefaults on a
            // live instance raises no property-change notifications, and listeners keep showing
            // the old values until something else notifies them.
            m_motionGenType                     = MotionTypes.SingleProfiled;
            // NaN carries through arithmetic: any calculation that uses an unset value, for
            // example NaN / 2, yields NaN rather than an ordinary number.
            m_motionGenProfiledDistance         = double.NaN;
            m_motionGenProfiledVelocity         = double.NaN;
            m_motionGenProfiledAcceleration     = double.NaN;
            m_motionGenDwell                    = double.NaN;

            m_stimGenVelAmplitude               = double.NaN;
            m_stimGenVelPeriod                  = double.NaN;
            m_stimGenPosnAmplitude              = double.NaN;
            m_stimGenPosnPeriod                 = double.NaN;
            m_stimGenTrqAmplitude               = double.NaN;
            m_stimGenTrqPeriod                  = double.NaN;
        }

        //------------------------------------------------------------------------
        // MotionGen Properties
        //------------------------------------------------------------------------
        public MotionTypes MotionGenType
        {
            get { return m_motionGenType; }
            // Each setter passes its own property name, so the change event identifies the
            // matching binding.
            set { SetProperty(ref m_motionGenType, value, nameof(MotionGenType)); }
        }

        public double MotionGenProfiledDistance
        {
            get { return m_motionGenProfiledDistance; }
            set { SetProperty(ref m_motionGenProfiledDistance, value, nameof(MotionGenProfiledDistance)); }
        }

        public double MotionGenProfiledVelocity
        {
            get { return m_motionGenProfiledVelocity; }
            set { SetProperty(ref m_motionGenProfiledVelocity, value, nameof(MotionGenProfiledVelocity)); }
        }

        public double MotionGenProfiledAcceleration
        {
            get { return m_motionGenProfiledAcceleration; }
            set { SetProperty(ref m_motionGenProfiledAcceleration, value, nameof(MotionGenProfiledAcceleration)); }
        }

        public double MotionGenDwell
        {
            get { return m_motionGenDwell; }
            set { SetProperty(ref m_motionGenDwell, value, nameof(MotionGenDwell)); }
        }


        //------------------------------------------------------------------------
        // Stimulus Properties
        //------------------------------------------------------------------------
        public double VelAmplitude
        {
            get { return m_stimGenVelAmplitude; }
            // The stimulus properties expose the m_stimGen fields under shorter names; for
            // example, VelAmplitude backs m_stimGenVelAmplitude.
            set { SetProperty(ref m_stimGenVelAmplitude, value, nameof(VelAmplitude)); }
        }

        public double VelPeriod
        {
            get { return m_stimGenVelPeriod; }
            set { SetProperty(ref m_stimGenVelPeriod, value, nameof(VelPeriod)); }
        }

        public double PosnAmplitude
        {
            get { return m_stimGenPosnAmplitude; }
            set { SetProperty(ref m_stimGenPosnAmplitude, value, nameof(PosnAmplitude)); }
        }

        public double PosnPeriod
        {
            get { return m_stimGenPosnPeriod; }
            set { SetProperty(ref m_stimGenPosnPeriod, value, nameof(PosnPeriod)); }
        }

        public double TrqAmplitude
        {
            get { return m_stimGenTrqAmplitude; }
            set { SetProperty(ref m_stimGenTrqAmplitude, value, nameof(TrqAmplitude)); }
        }

        public double TrqPeriod
        {
            get { return m_stimGenTrqPeriod; }
            set { SetProperty(ref m_stimGenTrqPeriod, value, nameof(TrqPeriod)); }
        }

        //------------------------------------------------------------------------
        // Tuning Set Properties
        //------------------------------------------------------------------------
        public IDictionary<int, IDictionary<int, string>> LoadedTuneSet
        {
            get { return m_loadedTuneSet; }
            // Replacing the whole dictionary goes through SetProperty, but adding or changing
            // entries inside it never reaches this setter.
            set { SetProperty(ref m_loadedTuneSet, value, nameof(LoadedTuneSet)); }
        }

        //------------------------------------------------------------------------
        // Public interface methods
        //------------------------------------------------------------------------
        public void NotifyLoadedTuningSetChanged()
        {
            // Raises PropertyChanged for LoadedTuneSet without replacing the reference; call it
            // after editing the dictionary's contents in place.
            OnPropertyChanged(nameof(LoadedTuneSet));
        }
    }
}
