/*
 * Tests of the fixed-size queue that holds a trace's pretrigger points: it keeps only the newest
 * points, and a queue made with size 0 (as the strip chart makes them before any capture size is
 * known) keeps nothing.
 */
using System.Linq;
using Syraren.Controls.Scope;
using Xunit;

namespace Scope.Tests
{
    public class FixedSizeQueueTests
    {
        [Fact]
        public void Enqueue_PastSize_DropsOldestPoints()
        {
            FixedSizeQueue<double> queue = new FixedSizeQueue<double>(3);

            foreach (double x in new[] { 0d, 1d, 2d, 3d, 4d })
            {
                queue.Enqueue(x);
            }

            Assert.Equal(new[] { 2d, 3d, 4d }, queue.ToArray());
        }

        [Fact]
        public void Enqueue_SizeZero_KeepsNothing()
        {
            FixedSizeQueue<bool> queue = new FixedSizeQueue<bool>(0);

            queue.Enqueue(true);

            Assert.Empty(queue);
        }
    }
}
