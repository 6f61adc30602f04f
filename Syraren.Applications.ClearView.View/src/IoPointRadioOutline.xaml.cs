/*
 * Adds to RadioOutline a set of dependency properties describing an I/O point and the size and
 * margin of an LED, so that styles and bindings can set them per instance. It holds no logic:
 * values are only stored and returned through GetValue and SetValue, and nothing here reacts when
 * they change.
 */
using System.Windows;
using Syraren.Applications.ClearView.ViewModel.Node.Io;

namespace Syraren.Applications.ClearView.View
{
    public class IoPointRadioOutline : RadioOutline
    {
        /// <summary>
        /// Margin around the LED; the default is zero on all sides.
        /// </summary>
        public static readonly DependencyProperty LedMarginProperty = 
            DependencyProperty.Register
                (
                    nameof(LedMargin), 
                    typeof(Thickness), 
                    typeof(IoPointRadioOutline), 
                    new PropertyMetadata(new Thickness(0))
                );
        public Thickness LedMargin
        {
            get { return (Thickness)GetValue(LedMarginProperty); }
            set { SetValue(LedMarginProperty, value); }
        }

        /// <summary>
        /// LED height as an int, defaulting to 10; LedWidth below has the same default, so an LED
        /// left unset is 10 by 10.
        /// </summary>
        public static readonly DependencyProperty LedHeightProperty = 
            DependencyProperty.Register
                (
                    nameof(LedHeight), 
                    typeof(int), 
                    typeof(IoPointRadioOutline), 
                    new PropertyMetadata(10)
                );
        public int LedHeight
        {
            get { return (int)GetValue(LedHeightProperty); }
            set { SetValue(LedHeightProperty, value); }
        }

        public static readonly DependencyProperty LedWidthProperty = 
            DependencyProperty.Register
                (
                    nameof(LedWidth), 
                    typeof(int), 
                    typeof(IoPointRadioOutline), 
                    new PropertyMetadata(10)
                );
        public int LedWidth
        {
            get { return (int)GetValue(LedWidthProperty); }
            set { SetValue(LedWidthProperty, value); }
        }

        /// <summary>
        /// The I/O point view model tied to this outline; with empty metadata its default is null.
        /// </summary>
        public static readonly DependencyProperty IoPointProperty = 
            DependencyProperty.Register
                (
                    nameof(IoPoint), 
                    typeof(IIoPointVM), 
                    typeof(IoPointRadioOutline),
                    new PropertyMetadata()
                );
        public IIoPointVM IoPoint
        {
            get { return (IIoPointVM) GetValue(IoPointProperty); }
            set { SetValue(IoPointProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so an outline with nothing bound reads as unused.
        /// </summary>
        public static readonly DependencyProperty IoPointUsedProperty = 
            DependencyProperty.Register
                (
                    nameof(IoPointUsed), 
                    typeof(bool), 
                    typeof(IoPointRadioOutline),
                    new PropertyMetadata(default(bool))
                );
        public bool IoPointUsed
        {
            get { return (bool) GetValue(IoPointUsedProperty); }
            set { SetValue(IoPointUsedProperty, value); }
        }

        /// <summary>
        /// Independent of IoPointUsed; neither flag is derived from IoPoint here, so each must be
        /// set or bound on its own.
        /// </summary>
        public static readonly DependencyProperty IoPointActiveUsageProperty = 
            DependencyProperty.Register
                (
                    nameof(IoPointActiveUsage), 
                    typeof(bool), 
                    typeof(IoPointRadioOutline),
                    new PropertyMetadata(default(bool))
                );
        public bool IoPointActiveUsage
        {
            get { return (bool) GetValue(IoPointActiveUsageProperty); }
            set { SetValue(IoPointActiveUsageProperty, value); }
        }
    }
}
