/*
 * Tests that drive DelegateCommand only through ICommand: executing it runs the given handler
 * once, and setting IsEnabled to false makes CanExecute return false and raises CanExecuteChanged
 * exactly once.
 */
using System.Windows.Input;
using UntitledProject1;
using Xunit;

namespace Tests
{
    public class DelegateCommandTests
    {
        [Fact]
        public void ExecuteRunsTheHandler()
        {
            int runs = 0;
            ICommand command = new DelegateCommand(delegate() { runs++; });

            command.Execute(null);

            Assert.Equal(1, runs);
        }

        [Fact]
        public void DisablingMakesCanExecuteFalseAndRaisesCanExecuteChanged()
        {
            var command = new DelegateCommand(delegate() { });
            ICommand asCommand = command;
            int raised = 0;
            asCommand.CanExecuteChanged += delegate { raised++; };
            Assert.True(asCommand.CanExecute(null));

            command.IsEnabled = false;

            Assert.False(asCommand.CanExecute(null));
            // One change of IsEnabled must give exactly one notification, so raising the event
            // twice would also fail this test.
            Assert.Equal(1, raised);
        }
    }
}
