/*
 * Stand-in for the SciChart chart library: the numeric range types. IRange is the untyped view an
 * axis exposes (Min, Max and Diff as boxed values the callers cast to double); DoubleRange is the
 * double range the callers build; RangeClipMode says which ends of a range limit apply.
 */
using System;

namespace SciChart.Data.Model
{
    /// <summary>
    /// A range with untyped bounds.
    /// </summary>
    public interface IRange
    {
        /// <summary>Gets or sets the lower bound.</summary>
        IComparable Min { get; set; }

        /// <summary>Gets or sets the upper bound.</summary>
        IComparable Max { get; set; }

        /// <summary>Gets Max - Min.</summary>
        IComparable Diff { get; }
    }

    /// <summary>
    /// Which ends of a visible-range limit are applied to an axis range.
    /// </summary>
    public enum RangeClipMode
    {
        /// <summary>Both ends are clipped to the limit.</summary>
        MinMax,

        /// <summary>Only the lower end is clipped.</summary>
        Min,

        /// <summary>Only the upper end is clipped.</summary>
        Max
    }

    /// <summary>
    /// A range of doubles.
    /// </summary>
    public class DoubleRange : IRange
    {
        /// <summary>Creates the range 0 to 0.</summary>
        public DoubleRange()
        {
        }

        /// <summary>Creates the range min to max.</summary>
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>Gets or sets the lower bound.</summary>
        public double Min { get; set; }

        /// <summary>Gets or sets the upper bound.</summary>
        public double Max { get; set; }

        /// <summary>Gets Max - Min.</summary>
        public double Diff => Max - Min;

        IComparable IRange.Min
        {
            get => Min;
            set => Min = Convert.ToDouble(value);
        }

        IComparable IRange.Max
        {
            get => Max;
            set => Max = Convert.ToDouble(value);
        }

        IComparable IRange.Diff => Diff;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is DoubleRange other && other.Min.Equals(Min) && other.Max.Equals(Max);

        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(Min, Max);

        /// <inheritdoc/>
        public override string ToString() => $"{Min} .. {Max}";
    }

    /// <summary>
    /// Helpers for reading an untyped range as doubles.
    /// </summary>
    internal static class RangeExtensions
    {
        internal static double MinAsDouble(this IRange range) => Convert.ToDouble(range.Min);

        internal static double MaxAsDouble(this IRange range) => Convert.ToDouble(range.Max);
    }
}
