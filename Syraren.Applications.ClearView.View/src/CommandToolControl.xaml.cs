using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for CommandToolControl.xaml
    /// </summary>
    public partial class CommandToolControl : UserControl
    {
        /// <summary>
        /// This Constructor will kickoff the intializing of the control.
        /// Then it will make sure to save the changes made when the control is unloaded.
        /// </summary>
        public CommandToolControl()
        {
            InitializeComponent();
            Loaded += CommandToolControl_Loaded;
            Unloaded += CommandToolControl_Unloaded;
        }
        /// <summary>
        /// This method causes the VM to save any changes made to the control when this method is called.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandToolControl_Unloaded(object sender, RoutedEventArgs e)
        {
            
            var vm = DataContext as ViewModel.CommandToolControlVM;
            if (vm != null)
            {
                vm.SaveCommand();
            }
        }
        /// <summary>
        /// This method sets the command index value of the VM to correspond to what command this view corresponds to.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandToolControl_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ViewModel.CommandToolControlVM;
            if (vm != null)
            {
                vm.CommandIndex = uint.Parse(Tag.ToString());                
            }
        }
    }
}
