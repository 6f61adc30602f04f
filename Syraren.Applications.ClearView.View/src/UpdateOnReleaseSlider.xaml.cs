/*
 * Slider that leaves its bound source untouched while the thumb is dragged. On drag start it saves
 * and clears the Value binding and keeps the current value as a local value. On drag completion it
 * restores the binding and sets the final value with SetCurrentValue, which goes through the
 * restored binding. A two-way binding therefore gets only the released value.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Syraren.Applications.ClearView.View
{
	public class UpdateOnReleaseSlider : Slider
    {
        /// <summary>
        /// Non-null only between the start and end of a drag that began while Value was bound.
        /// </summary>
        private BindingBase SuppressedBinding { get; set; }

		protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);

            var expression = BindingOperations.GetBindingExpressionBase(this, Slider.ValueProperty);
            if (expression != null)
            {
                // store the binding for later
                SuppressedBinding = expression.ParentBindingBase;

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
            if (SuppressedBinding != null)
            {
                // store the value
                var value = this.Value;

				// restore binding
                BindingOperations.SetBinding(this, Slider.ValueProperty, SuppressedBinding);

                // update target with stored value
                SetCurrentValue(Slider.ValueProperty, value);

                // reset
                SuppressedBinding = null;
            }
            // Base handling runs after the binding is restored, so drag-completed listeners see
            // the bound state.
            base.OnThumbDragCompleted(e);
        }
    }
}
