/*
 * The settings of one message box (text, title, buttons, image and default result) passed from
 * view models and the model to whatever shows it, and the delegate type that shows one and
 * returns the user's answer.
 */
using System.Windows;

namespace Syraren.Utilities.MvvmToolKit
{
    /// <summary>
    /// Shows a message box described by p and returns the button the user chose.
    /// </summary>
    /// <param name="p">What the message box shows</param>
    /// <returns>The user's answer</returns>
    public delegate MessageBoxResult MessageBoxCreator(MessageBoxParamGroup p);

    /// <summary>
    /// The parameters of one message box, in the order of MessageBox.Show.
    /// </summary>
    public class MessageBoxParamGroup
    {
        #region Constructors and Destructors

        /// <summary>
        /// Creates the parameters of a message box.
        /// </summary>
        /// <param name="text">The message shown in the box</param>
        /// <param name="caption">The title of the box</param>
        /// <param name="button">The buttons offered</param>
        /// <param name="icon">The image shown beside the text</param>
        /// <param name="defaultResult">The result when the box closes without a choice</param>
        public MessageBoxParamGroup(string text, string caption,
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            Text = text;
            Title = caption;
            Buttons = button;
            Image = icon;
            DefaultResult = defaultResult;
        }

        /// <summary>
        /// Creates the parameters of a message box with no default result; here the caption is
        /// the message shown in the box and the title is the title of the box.
        /// </summary>
        /// <param name="caption">The message shown in the box</param>
        /// <param name="title">The title of the box</param>
        /// <param name="button">The buttons offered</param>
        /// <param name="icon">The image shown beside the text</param>
        public MessageBoxParamGroup(string caption, string title, MessageBoxButton button, MessageBoxImage icon)
            : this(caption, title, button, icon, MessageBoxResult.None)
        {
        }

        #endregion

        #region Property Methods

        /// <summary>
        /// The message shown in the box
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// The title of the box
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// The buttons offered
        /// </summary>
        public MessageBoxButton Buttons { get; }

        /// <summary>
        /// The image shown beside the text
        /// </summary>
        public MessageBoxImage Image { get; }

        /// <summary>
        /// The result when the box closes without a choice
        /// </summary>
        public MessageBoxResult DefaultResult { get; }

        #endregion
    }
}
