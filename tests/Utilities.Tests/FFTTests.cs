/*
 * The magnitude spectrum of a sine that falls on bin 8 peaks there, at the sine's amplitude.
 */
using Syraren.Utilities.SignalProcessing;
using Xunit;

namespace Utilities.Tests
{
    public class FFTTests
    {
        [Fact]
        public void SinePeaksAtItsBin()
        {
            const int count = 256;
            const int bin = 8;
            var samples = Enumerable.Range(0, count).Select(i => 2.0 * Math.Sin(2 * Math.PI * bin * i / count)).ToList();

            var magnitude = FFT.CalcMagnitude(samples, 0, count - 1, true);

            Assert.Equal(count, magnitude.Length);
            var firstHalf = magnitude.Take(count / 2).ToList();
            Assert.Equal(bin, firstHalf.IndexOf(firstHalf.Max()));
            Assert.Equal(2.0, magnitude[bin], 6);
        }
    }
}
