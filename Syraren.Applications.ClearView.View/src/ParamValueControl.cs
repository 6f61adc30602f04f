/*
 * The value half of a ParamEditableControl: a text box bound to the Value of the parameter view
 * model in the DataContext. The box is exposed through TextBox so that window code can validate an
 * entry and commit it through its binding.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace Syraren.Applications.ClearView.View
{
    public class ParamValueControl : ContentControl
    {
        #region Constructors

        public ParamValueControl()
        {
            TextBox = new TextBox();
            // Default trigger for TextBox.Text (lost focus); callers commit explicitly on Enter.
            TextBox.SetBinding(TextBox.TextProperty, new Binding("Value"));
            Content = TextBox;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The text box that shows and edits the parameter value.
        /// </summary>
        public TextBox TextBox { get; }

        #endregion
    }
}
