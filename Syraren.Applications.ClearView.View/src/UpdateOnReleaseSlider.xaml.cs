using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Syraren.Applications.ClearView.View
{
	public class UpdateOnReleaseSlider : Slider
    {
        private BindingBase SupressedBinding { get; set; }

		protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);

            var expression = BindingOperations.GetBindingExpressionBase(this, Slider.ValueProperty);
            if (expression != null)
            {
                // store the binding for later
                SupressedBinding = expression.ParentBindingBase;

                // store the value for later
                var value = this.Value;

                // remove binding
                BindingOperations.ClearBinding(this, Slider.ValueProperty);

				// set value
                SetValue(Slider.ValueProperty, value);
            }
        }

		protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
		{
            if (SupressedBinding != null)
            {
                // store the value
                var value = this.Value;

				// restore binding
                BindingOperations.SetBinding(this, Slider.ValueProperty, SupressedBinding);

                // update target with stored value
                SetCurrentValue(Slider.ValueProperty, value);

                // reset
                SupressedBinding = null;
            }
            base.OnThumbDragCompleted(e);
        }
    }
}
