/*
 * Keeps six input-selection boxes showing what their bound settings actually hold. Each box's
 * SelectionChanged handler re-reads the SelectedValue binding from its source, so the setting's
 * stored value wins over the pick the user just made. The handlers are attached on Loaded and
 * detached on Unloaded. Unless Close has been called, Unloaded subscribes to Loaded again, so the
 * cycle repeats each time the control is shown. Close ends that cycle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IoHubMotorConfigControl.xaml
    /// </summary>
    public partial class IoHubMotorConfigControl : UserControl
    {
        /// <summary>
        /// Set only by Close; once true, Unloaded stops re-subscribing to Loaded.
        /// </summary>
        private bool m_ownerClosed = false;
        public IoHubMotorConfigControl() 
        {
            InitializeComponent();

            //Proxy of the Loaded event
            Loaded += IoHubMotorConfigControl_Loaded;
        }

        //Proxy of the Loaded event, executes once
        private void IoHubMotorConfigControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Remove the event since it only needs to happen once
            Loaded -= IoHubMotorConfigControl_Loaded;

            //Subscribe the SelectionChanged event to the handlers
            PosLimComboBox.SelectionChanged += PosLimComboBox_SourceUpdated;          
            // Every box gets its own handler because each handler refreshes only its own box's
            // binding.
            NegLimComboBox.SelectionChanged += NegLimComboBox_SourceUpdated;
            HomeSwitchComboBox.SelectionChanged += HomeSwitchComboBox_SourceUpdated;
            StopSwitchComboBox.SelectionChanged += StopSwitchComboBox_SourceUpdated;
            PosnCapComboBox.SelectionChanged += PosnCapComboBox_SourceUpdated;
            BrakeComboBox.SelectionChanged += BrakeComboBox_SourceUpdated;

            //Subscribe the Unloaded event to the handler
            Unloaded += IoHubMotorConfigControl_Unloaded;

        }

        //Proxy of the Unloaded event, executes once
        private void IoHubMotorConfigControl_Unloaded(object sender, RoutedEventArgs args)
        {
            //Remove the event since it only needs to happen once
            Unloaded -= IoHubMotorConfigControl_Unloaded;

            //Unsubscribe the SelectionChanged event from the handlers
            PosLimComboBox.SelectionChanged -= PosLimComboBox_SourceUpdated;
            NegLimComboBox.SelectionChanged -= NegLimComboBox_SourceUpdated;
            HomeSwitchComboBox.SelectionChanged -= HomeSwitchComboBox_SourceUpdated;
            StopSwitchComboBox.SelectionChanged -= StopSwitchComboBox_SourceUpdated;
            PosnCapComboBox.SelectionChanged -= PosnCapComboBox_SourceUpdated;
            BrakeComboBox.SelectionChanged -= BrakeComboBox_SourceUpdated;

            // Re-arming Loaded lets a control that returns to the visual tree attach its handlers
            // again. Without it, a shown-again control would stop refreshing its boxes.
            if (!m_ownerClosed)
            {
                Loaded += IoHubMotorConfigControl_Loaded;
            }
        }

        private void PosLimComboBox_SourceUpdated(object sender, EventArgs e)
        {
            // UpdateTarget copies the source's current value into SelectedValue, undoing any pick
            // the source did not keep. If the box has no binding on SelectedValue, the expression
            // is null and nothing happens.
            var exp = PosLimComboBox.GetBindingExpression(Selector.SelectedValueProperty);
            exp?.UpdateTarget();
        }

        private void NegLimComboBox_SourceUpdated(object sender, EventArgs e)
        {
            var exp = NegLimComboBox.GetBindingExpression(Selector.SelectedValueProperty);
            exp?.UpdateTarget();
        }

        private void HomeSwitchComboBox_SourceUpdated(object sender, EventArgs e)
        {
            var exp = HomeSwitchComboBox.GetBindingExpression(Selector.SelectedValueProperty);
            exp?.UpdateTarget();
        }

        private void StopSwitchComboBox_SourceUpdated(object sender, EventArgs e)
        {
            var exp = StopSwitchComboBox.GetBindingExpression(Selector.SelectedValueProperty);
            exp?.UpdateTarget();
        }

        private void PosnCapComboBox_SourceUpdated(object sender, EventArgs e)
        {
            var exp = PosnCapComboBox.GetBindingExpression(Selector.SelectedValueProperty);
            exp?.UpdateTarget();
        }

        private void BrakeComboBox_SourceUpdated(object sender, EventArgs e)
        {
            var exp = BrakeComboBox.GetBindingExpression(Selector.SelectedValueProperty);
            exp?.UpdateTarget();
        }

        /// <summary>
        /// Also removes a pending Loaded subscription, so a control that is already unloaded never
        /// attaches again. A control that is still loaded detaches once on its next Unloaded and is
        /// not re-armed.
        /// </summary>
        public void Close()
        {
            m_ownerClosed = true;
            Loaded -= IoHubMotorConfigControl_Loaded;
        }
    }
}
