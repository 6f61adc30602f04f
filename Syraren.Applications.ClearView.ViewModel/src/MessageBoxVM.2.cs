/*
 * Backs a custom message box dialog. The constructor copies the text, title, button set and image
 * from a MessageBoxParamGroup, then picks the button captions and the icon path. It also builds
 * one command that the buttons call with a result string. That command stores the matching
 * MessageBoxResult and then sets DialogResult to true, which a bound view can use as its signal to
 * close.
 */
using System;
using System.Windows;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class MessageBoxVM : ObservableObject
    {
        public MessageBoxVM(MessageBoxParamGroup paramGroup)
        {
            Text = paramGroup.Text;
            Title = paramGroup.Title;
            Buttons = paramGroup.Buttons;
            Image = paramGroup.Image;
            // The default of a nullable MessageBoxResult is null, so Result reads null until the
            // command has run.
            Result = default;
            // Every branch gives RightButton a caption. LeftButton is empty for OK and for any
            // unlisted value, which makes LeftButtonOn false and leaves a single right-hand OK
            // button.
            switch (Buttons)
            {
                case MessageBoxButton.YesNo:
                case MessageBoxButton.YesNoCancel:
                    LeftButton = "Yes";
                    RightButton = "No";
                    break;
                case MessageBoxButton.OKCancel:
                    LeftButton = "OK";
                    RightButton = "Cancel";
                    break;
                case MessageBoxButton.OK:
                default:
                    LeftButton = "";
                    RightButton = "OK";
                    break;
            }
            switch (Image)
            {
                case MessageBoxImage.Warning:
                    ImagePath = "..\\Resources/yellow-triangle.png";
                    break;
                case MessageBoxImage.Information:
                    ImagePath = "..\\Resources\\Icon/info.ico";
                    break;
                // In WPF, Hand has the same numeric value as Error and Stop, so all three get the
                // red triangle.
                case MessageBoxImage.Hand:
                    ImagePath = "..\\Resources/red-triangle.png";
                    break;
                case MessageBoxImage.Question:
                    ImagePath = "..\\Resources/tooltipIcon.png";
                    break;
                // None, and any value outside the WPF set, falls back to the application icon.
                default:
                    ImagePath = "..\\Resources/Icon/ClearView.ico";
                    break;
            }

            ActionCommand = new RelayCommand<string>(resultString =>
            {
                // Any string other than the five handled here, including null, keeps the caller's
                // DefaultResult. For example, a button bound with "Abort" yields DefaultResult.
                MessageBoxResult result = paramGroup.DefaultResult;
                switch (resultString)
                {
                    case "OK":
                        result = MessageBoxResult.OK;
                        break;
                    case "Cancel":
                        result = MessageBoxResult.Cancel;
                        break;
                    case "Yes":
                        result = MessageBoxResult.Yes;
                        break;
                    case "No":
                        result = MessageBoxResult.No;
                        break;
                    case "None":
                        result = MessageBoxResult.None;
                        break;
                }
                // Result is assigned before DialogResult, so anything that reacts to the
                // DialogResult change already sees the chosen result.
                Result = result;
                DialogResult = true;
            });
        }

        public string Text { get; }
        public string Title { get; }
        public MessageBoxButton Buttons { get; }
        public bool LeftButtonOn => !String.IsNullOrEmpty(LeftButton);
        public string LeftButton { get; }
        public string RightButton { get; }
        public MessageBoxImage Image { get; }
        public string ImagePath { get; }
        public IRelayCommand<string> ActionCommand { get; }
        public MessageBoxResult? Result { get; private set; }
        private bool?   m_dialogResult;
        public bool?    DialogResult
        {
            get => m_dialogResult;
            private set
            {
                SetProperty(ref m_dialogResult, value);
            }
        }
        /// <summary>
        /// The IsDisposed check makes repeat calls do nothing. The command is disposed only on the
        /// explicit dispose path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    ActionCommand.Dispose();
                }
            }
        }
    }
}
