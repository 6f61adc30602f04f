/*
 * Magnitude spectrum of a run of real samples. CalcMagnitude takes samples[start..end] (both
 * ends included), pads them with zeros up to the next power of two, runs an iterative radix-2
 * FFT and returns |X[k]| for every bin 0..size-1, so the second half mirrors the first and bin k
 * lies at k * sampleRate / size. With normalize set, each bin is scaled to the amplitude of the
 * sine it holds (2|X[k]|/n over the n real samples, |X[0]|/n for the mean), so a sine of
 * amplitude A whose frequency falls on bin k reads A there.
 */
using System.Numerics;

namespace Syraren.Utilities.SignalProcessing
{
    public static class FFT
    {
        /// <summary>
        /// The magnitudes of samples[start..end]; empty when end is before start.
        /// </summary>
        public static double[] CalcMagnitude(IList<double> samples, uint start, uint end, bool normalize = true)
        {
            if (end < start || samples.Count == 0)
            {
                return Array.Empty<double>();
            }

            end = Math.Min(end, (uint)samples.Count - 1);
            int count = (int)(end - start + 1);
            int size = 1;
            while (size < count)
            {
                size <<= 1;
            }

            var data = new Complex[size];
            for (int i = 0; i < count; i++)
            {
                data[i] = new Complex(samples[(int)start + i], 0);
            }

            Transform(data);

            var magnitude = new double[size];
            for (int k = 0; k < size; k++)
            {
                magnitude[k] = data[k].Magnitude;
                if (normalize)
                {
                    magnitude[k] *= (k == 0 ? 1.0 : 2.0) / count;
                }
            }
            return magnitude;
        }

        /// <summary>
        /// In-place forward transform; data.Length must be a power of two.
        /// </summary>
        private static void Transform(Complex[] data)
        {
            int n = data.Length;

            // Bit-reversal permutation.
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    (data[i], data[j]) = (data[j], data[i]);
                }
            }

            for (int length = 2; length <= n; length <<= 1)
            {
                double angle = -2 * Math.PI / length;
                var step = new Complex(Math.Cos(angle), Math.Sin(angle));
                for (int i = 0; i < n; i += length)
                {
                    var w = Complex.One;
                    for (int k = 0; k < length / 2; k++)
                    {
                        var even = data[i + k];
                        var odd = data[i + k + length / 2] * w;
                        data[i + k] = even + odd;
                        data[i + k + length / 2] = even - odd;
                        w *= step;
                    }
                }
            }
        }
    }
}
