/*
 * Checks conversion between prefixed units. The unit Convert is called on is the unit of the
 * value, and the argument is the target unit. Position conversions also take counts per
 * revolution, and passing null for it throws.
 */
using Syraren.Utilities.Units;
using Xunit;

namespace Foundation.Tests
{
    public class UnitsTests
    {
        [Fact]
        public void ConvertsBetweenPrefixedUnits()
        {
            var milliSeconds = new PrefixedUnit(Prefix.Milli, Time.Seconds);

            // 1500 ms converts to 1.5 s.
            Assert.Equal(1.5, milliSeconds.Convert(new PrefixedUnit(Time.Seconds), 1500), 9);
            Assert.Equal(2500, new PrefixedUnit(Time.Seconds).Convert(milliSeconds, 2.5), 9);
            // 2 revolutions at 3200 counts each is 6400 counts, which is 6.4 kilocounts.
            Assert.Equal(6.4, new PrefixedUnit(Position.Revolutions).Convert(new PrefixedUnit(Prefix.Kilo, Position.Counts), 2, 3200), 9);
        }

        [Fact]
        public void ConvertsTimeToTheSameUnitWithAPrefix()
        {
            // A plain unit converts to its own prefixed form: 2.5 s is 2500 ms.
            Assert.Equal(2500, Time.Seconds.Convert(new PrefixedUnit(Prefix.Milli, Time.Seconds), 2.5), 9);
        }

        [Fact]
        public void PositionNeedsCountsPerRevolution()
        {
            Assert.ThrowsAny<ArgumentException>(() => Position.Revolutions.Convert(Position.Counts, 2, null));
        }
    }
}
