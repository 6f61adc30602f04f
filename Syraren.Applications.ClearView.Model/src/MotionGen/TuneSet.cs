/*
 * Holds one set of tuning values as three observable dictionaries keyed by an int and split by
 * value type: whole numbers, doubles and raw byte arrays. The constructor calls ApplyDefaults, so
 * all three start empty. Replacing a whole dictionary through a property raises PropertyChanged,
 * but editing its entries does not.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.Model.MotionGen
{
    public class TuneSet :
        ObservableObject,
        ISerializable
    {
        private IDictionary<int, int> m_intSet;
        private IDictionary<int, double> m_doubleSet;
        /// <summary>
        /// Each entry refers to its byte array, so changing the bytes of that array changes the
        /// stored value and raises no notification.
        /// </summary>
        private IDictionary<int, byte[]> m_bitFieldSet;


        public TuneSet() { ApplyDefaults(); }

        [MemberNotNull(nameof(m_intSet),
                       nameof(m_doubleSet),
                       nameof(m_bitFieldSet))]
        public void ApplyDefaults()
        {
            m_intSet = new Dictionary<int, int>();
            m_doubleSet = new Dictionary<int, double>();
            m_bitFieldSet = new Dictionary<int, byte[]>();
        }


        public IDictionary<int, int> IntSet
        {
            get => m_intSet;
            set => SetProperty(ref m_intSet, value);
        }
        public IDictionary<int, double> DoubleSet
        {
            get => m_doubleSet;
            set => SetProperty(ref m_doubleSet, value);
        }
        public IDictionary<int, byte[]> BitFieldSet
        {
            get => m_bitFieldSet;
            set => SetProperty(ref m_bitFieldSet, value);
        }
    }
}
