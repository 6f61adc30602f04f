namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for AboutSplash.xaml
    /// </summary>
    public partial class AboutSplash
    {
        public AboutSplash()
        {
            InitializeComponent();
        }
    }
}
