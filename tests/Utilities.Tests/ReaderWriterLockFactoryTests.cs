/*
 * While a write lock is held, a reader on another thread waits, and it gets in once the write
 * lock is released.
 */
using Syraren.Utilities.DisposableLocks;
using Xunit;

namespace Utilities.Tests
{
    public class ReaderWriterLockFactoryTests
    {
        [Fact]
        public void WriteLockExcludesReaders()
        {
            using var factory = new ReaderWriterLockFactory();
            var reader = new Thread(() =>
            {
                using (factory.ReadLock())
                {
                }
            });
            using (factory.WriteLock())
            {
                reader.Start();
                Assert.False(reader.Join(200));
            }
            Assert.True(reader.Join(5000));
        }
    }
}
