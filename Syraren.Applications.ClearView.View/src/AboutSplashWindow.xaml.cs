/*
 * Builds the about splash window from its markup; beyond loading the component it adds no
 * behaviour.
 */
using Syraren.Applications.ClearView.ViewModel;
using System.Windows;
using static System.Windows.Input.Key;

namespace Syraren.Applications.ClearView.View
{
    public partial class AboutSplashWindow : Window
    {
        public AboutSplashWindow()
        {
            InitializeComponent();
        }
    }
}
