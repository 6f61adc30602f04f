/*
 * Window holding four per-motor input controls. When it closes, it tells each control to stop
 * re-attaching its handlers on later Loaded events.
 */
using System;
using System.Windows;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IoHubMotorConfigWindow.xaml
    /// </summary>
    public partial class IoHubMotorConfigWindow : PersistedLocationWindow
    {
        public IoHubMotorConfigWindow() :
            base()
        {
            InitializeComponent();                      
            Closed += IoHubMotorConfigWindow_Closed;
        }

        //Proxy of the Closed event
        private void IoHubMotorConfigWindow_Closed(object sender, EventArgs e)
        {
            // Detaching first means this runs only once for this window.
            Closed -= IoHubMotorConfigWindow_Closed;
            // All four controls need Close; any one that missed it would keep re-arming itself.
            Motor0Control.Close();
            Motor1Control.Close();
            Motor2Control.Close();
            Motor3Control.Close();
        }

    }
}
