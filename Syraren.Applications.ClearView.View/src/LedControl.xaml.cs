/*
 * Declares an LED indicator whose markup is built by InitializeComponent and whose state and two
 * colours are dependency properties, so they can be bound and styled per instance. State defaults
 * to false; the on and off brushes default to red and black.
 */
using System.Windows.Media;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for LedControl.xaml
    /// </summary>
    public partial class LedControl
    {
        /// <summary>
        /// As a dependency property, State can be a binding target, and its changes reach anything
        /// in the markup bound to it through the property system.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StateProperty = 
            System.Windows.DependencyProperty.Register
                (
                    nameof(State), 
                    typeof(bool), 
                    typeof(LedControl),
                    new System.Windows.PropertyMetadata(false)
                );
        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Brushes.Red and Brushes.Black are frozen shared brushes, so every LedControl starts with
        /// the same unmodifiable default instance.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OnColorProperty = 
            System.Windows.DependencyProperty.Register
                (
                    nameof(OnColor), 
                    typeof(Brush), 
                    typeof(LedControl),
                    new System.Windows.PropertyMetadata(Brushes.Red)
                );
        public Brush OnColor
        {
            get { return (Brush)GetValue(OnColorProperty); }
            set { SetValue(OnColorProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty OffColorProperty = 
            System.Windows.DependencyProperty.Register
                (
                    nameof(OffColor), 
                    typeof(Brush), 
                    typeof(LedControl),
                    new System.Windows.PropertyMetadata(Brushes.Black)
                );
        public Brush OffColor
        {
            get { return (Brush)GetValue(OffColorProperty); }
            set { SetValue(OffColorProperty, value); }
        }

        public LedControl()
        {
            InitializeComponent();
        }
    }
}
