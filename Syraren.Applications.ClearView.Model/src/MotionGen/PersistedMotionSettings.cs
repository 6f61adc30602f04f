/*
 * Keeps the motion generator and stimulus generator settings together with the loaded tuning sets
 * in one observable object that also implements the persistence ISerializable interface. The
 * constructor calls ApplyDefaults, so every number starts as double.NaN and the tune set map
 * starts empty. Each property setter goes through SetProperty, so data bindings hear about
 * changes. Edits made inside the LoadedTuneSet dictionary do not pass through its setter, so code
 * that edits it in place must call NotifyLoadedTuningSetChanged afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.Model.MotionGen
{
    public class PersistedMotionSettings :
        ObservableObject,
        ISerializable
    {
        private double m_motionGenProfiledDistance;
        private double m_motionGenProfiledVelocity;
        private double m_motionGenProfiledAcceleration;
        private double m_motionGenDwell;
        private double m_stimGenVelAmplitude;
        private double m_stimGenVelPeriod;
        private double m_stimGenPosnAmplitude;
        private double m_stimGenPosnPeriod;
        private double m_stimGenTrqAmplitude;
        private double m_stimGenTrqPeriod;
        private MotionTypes m_motionGenType;
        /// <summary>
        /// Tune sets keyed by an int. The property raises a change only when a different dictionary
        /// object is assigned, not when its entries change.
        /// </summary>
        private IDictionary<int, TuneSet> m_loadedTuneSet;


        public PersistedMotionSettings() { ApplyDefaults(); }


        /// <summary>
        /// Resets every field by assigning the backing fields directly, so it raises no
        /// PropertyChanged events. The MemberNotNull list lets the constructor satisfy nullable
        /// analysis simply by calling this method.
        /// </summary>
        [MemberNotNull(nameof(m_loadedTuneSet),
                       nameof(m_motionGenProfiledDistance),
                       nameof(m_motionGenProfiledVelocity),
                       nameof(m_motionGenProfiledAcceleration),
                       nameof(m_motionGenDwell),
                       nameof(m_stimGenVelAmplitude),
                       nameof(m_stimGenVelPeriod),
                       nameof(m_stimGenPosnAmplitude),
                       nameof(m_stimGenPosnPeriod),
                       nameof(m_stimGenTrqAmplitude),
                       nameof(m_stimGenTrqPeriod))]
        public void ApplyDefaults()
        {
            m_loadedTuneSet = new Dictionary<int, TuneSet>();
            // SingleProfiled is the motion type in effect until a caller sets another.
            m_motionGenType = MotionTypes.SingleProfiled;

            // NaN marks a distance, velocity, acceleration or dwell that has no value yet. Because
            // double equality treats NaN as equal to NaN, setting NaN again through a property
            // raises no change event.
            m_motionGenProfiledDistance = double.NaN;
            m_motionGenProfiledVelocity = double.NaN;
            m_motionGenProfiledAcceleration = double.NaN;
            m_motionGenDwell = double.NaN;

            // The velocity, position and torque stimulus amplitudes and periods start unset in the
            // same way.
            m_stimGenVelAmplitude = double.NaN;
            m_stimGenVelPeriod = double.NaN;
            m_stimGenPosnAmplitude = double.NaN;
            m_stimGenPosnPeriod = double.NaN;
            m_stimGenTrqAmplitude = double.NaN;
            m_stimGenTrqPeriod = double.NaN;
        }

        /// <summary>
        /// Every setter below uses SetProperty, which stores the value and raises PropertyChanged
        /// only when the new value differs from the old one.
        /// </summary>
        public MotionTypes MotionGenType
        {
            get => m_motionGenType;
            set => SetProperty(ref m_motionGenType, value);
        }
        public double MotionGenProfiledDistance
        {
            get => m_motionGenProfiledDistance;
            set => SetProperty(ref m_motionGenProfiledDistance, value);
        }
        public double MotionGenProfiledVelocity
        {
            get => m_motionGenProfiledVelocity;
            set => SetProperty(ref m_motionGenProfiledVelocity, value);
        }
        public double MotionGenProfiledAcceleration
        {
            get => m_motionGenProfiledAcceleration;
            set => SetProperty(ref m_motionGenProfiledAcceleration, value);
        }
        public double MotionGenDwell
        {
            get => m_motionGenDwell;
            set => SetProperty(ref m_motionGenDwell, value);
        }
        public double VelAmplitude
        {
            get => m_stimGenVelAmplitude;
            set => SetProperty(ref m_stimGenVelAmplitude, value);
        }
        public double VelPeriod
        {
            get => m_stimGenVelPeriod;
            set => SetProperty(ref m_stimGenVelPeriod, value);
        }
        public double PosnAmplitude
        {
            get => m_stimGenPosnAmplitude;
            set => SetProperty(ref m_stimGenPosnAmplitude, value);
        }
        public double PosnPeriod
        {
            get => m_stimGenPosnPeriod;
            set => SetProperty(ref m_stimGenPosnPeriod, value);
        }
        public double TrqAmplitude
        {
            get => m_stimGenTrqAmplitude;
            set => SetProperty(ref m_stimGenTrqAmplitude, value);
        }
        public double TrqPeriod
        {
            get => m_stimGenTrqPeriod;
            set => SetProperty(ref m_stimGenTrqPeriod, value);
        }

        public IDictionary<int, TuneSet> LoadedTuneSet
        {
            get => m_loadedTuneSet;
            set => SetProperty(ref m_loadedTuneSet, value);
        }

        /// <summary>
        /// Raises PropertyChanged for LoadedTuneSet without replacing the dictionary. Call it after
        /// adding, removing or changing entries in place, because assigning the same reference
        /// through the setter would raise nothing.
        /// </summary>
        public void NotifyLoadedTuningSetChanged()
        {
            OnPropertyChanged(nameof(LoadedTuneSet));
        }
    }
}
