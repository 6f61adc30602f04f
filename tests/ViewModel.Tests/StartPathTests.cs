/*
 * The start path's resource reads: the event sounds by the resource name the designer class asks
 * for.
 */
using Syraren.Applications.ClearView.ViewModel.Properties;
using Xunit;

namespace ViewModel.Tests
{
    public class StartPathTests
    {
        [Fact]
        public void EventSoundsLoadByTheDesignerClassName()
        {
            foreach (var sound in new[] { Resources.frcLimit, Resources.voltLimit, Resources.limitSwitch,
                                          Resources.shutdown, Resources.online, Resources.offline })
            {
                using (sound)
                    Assert.True(sound.Length > 0);
            }
        }
    }
}
