/*
 * The relay command wrapper as view models use it: held as an IRelayCommand, run by Execute,
 * and re-asked through its can-execute function after NotifyCanExecuteChanged.
 */
using CommunityToolkit.Mvvm.Input;
using Syraren.Utilities.MvvmToolKit;
using Xunit;

namespace MvvmToolKit.Tests
{
    public class RelayCommandWrapperTests
    {
        [Fact]
        public void ExecutesActionAndReevaluatesCanExecute()
        {
            var runs = 0;
            string configPath = null;
            IRelayCommand command = new RelayCommandWrapper(() => runs++, () => !string.IsNullOrWhiteSpace(configPath));
            var changes = 0;
            command.CanExecuteChanged += (s, e) => changes++;

            Assert.False(command.CanExecute(null));

            configPath = "hub.xml";
            command.NotifyCanExecuteChanged();

            Assert.Equal(1, changes);
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(1, runs);
        }
    }
}
