/*
 * Stops a Slider's Value binding from updating while the thumb is dragged: the binding is removed
 * when the drag starts and restored with the final value when the drag ends. Clicks on the track
 * are not thumb drags, so they still update the source at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// A Slider that only updates the Value Dependency Property after only when
    /// a value is dragged, or the slider is released. Clicking the slider will move it instantly.
    /// This behavior allows commit only changed values to PSOC commands.
    /// </summary>
    public class UpdateOnReleaseSlider: Slider
    {
        BindingBase SuppressedBinding { get; set; }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            var expr = BindingOperations.GetBindingExpressionBase(this, Slider.ValueProperty);
            if (expr != null)
            {
                SuppressedBinding = expr.ParentBindingBase;
                double v = Value;
                // The value is captured first and set locally after ClearBinding, so the thumb
                // stays where it was instead of falling back to the default.
                BindingOperations.ClearBinding(this, Slider.ValueProperty);
                SetValue(Slider.ValueProperty, v);
            }
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            if (SuppressedBinding != null)
            {
                double v = Value;
                // Restoring the binding can pull in the source's older value, so the saved value
                // is reapplied with SetCurrentValue, which keeps the binding attached.
                BindingOperations.SetBinding(this, Slider.ValueProperty, SuppressedBinding);
                SetCurrentValue(Slider.ValueProperty, v);
                SuppressedBinding = null;
            }
            base.OnThumbDragCompleted(e);
        }
    }
}
