/*
 * Backs a custom dialog shaped like the WPF MessageBox. The constructor turns a MessageBoxButton
 * choice into up to three button captions and a MessageBoxImage into an icon path. ActionCommand
 * receives the clicked caption, maps it back to a MessageBoxResult, and sets DialogResult to true
 * so the view can close.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// modeled after .net's message box class
    /// the dialog box to customize
    /// has 3 buttons
    /// farLeft, left, and right
    /// any button can be blank, so you can make a two button one
    /// 
    /// based upon .net's message box
    /// meaning some default values, based upon style, must be converted
    /// 
    /// left button can be ok or yes
    /// </summary>
    public class MessageBoxVM : ObservableObject, IDisposable
    {
        #region Properties (17) 

        /// <summary>
        /// A button is shown only when its caption is non-empty; the constructor leaves
        /// FarLeftButton and LeftButton empty for some button sets.
        /// </summary>
        public bool FarLeftButtonOn => !String.IsNullOrEmpty(FarLeftButton);

        public string FarLeftButton { get; } = String.Empty;

        public bool LeftButtonOn => !String.IsNullOrEmpty(LeftButton);

        public string LeftButton { get; } = String.Empty;

        /// <summary>
        /// Every branch of the constructor's switch sets RightButton, so it is never empty after
        /// construction.
        /// </summary>
        public string RightButton { get; } = String.Empty;
        //exposed results

        public IRelayCommand<string> ActionCommand { get; }

        //user data

        public MessageBoxButton Buttons { get; }

        public string Text { get; }

        public string Title { get; }

        /// <summary>
        /// Null until a button runs ActionCommand. It raises no change notification, so readers
        /// should react to DialogResult instead.
        /// </summary>
        public MessageBoxResult? Result { get; private set; }

        /// <summary>
        /// Set only to true, by ActionCommand, whichever button was pressed. The choice itself is
        /// in Result.
        /// </summary>
        public bool? DialogResult {
            get => m_dialogResult;
            private set => SetProperty(ref m_dialogResult, value);
        }

        private bool? m_dialogResult;

        public MessageBoxImage Image { get; }

        /// <summary>
        /// A relative resource path chosen from Image in the constructor.
        /// </summary>
        public string ImagePath { get; }

        #endregion //Properties

        /// <summary>
        /// The caption strings assigned here are the same strings ActionCommand matches, so a
        /// button bound with its own caption as the command parameter yields the matching result.
        /// </summary>
        public MessageBoxVM(MessageBoxParamGroup paramGroup)
        {
            this.Text = paramGroup.Text;
            this.Title = paramGroup.Title;
            this.Buttons = paramGroup.Buttons;
            this.Image = paramGroup.Image;


            //determine if the buttons are usable, based upon the message box button class
            Result = null;

            //determine the buttons to display, based upon the message box button class
            switch (this.Buttons)
            {
                case MessageBoxButton.YesNo:
                    LeftButton = "Yes";
                    RightButton = "No";
                    break;
                // Only the three-button layout fills FarLeftButton, placing Cancel at the far
                // left.
                case MessageBoxButton.YesNoCancel:
                    FarLeftButton = "Cancel";
                    LeftButton = "Yes";
                    RightButton = "No";
                    break;
                case MessageBoxButton.OKCancel:
                    LeftButton = "OK";
                    RightButton = "Cancel";
                    break;
                case MessageBoxButton.OK:
                // MessageBoxButton.OK and any other value give a single OK button on the right.
                default:
                    RightButton = "OK";
                    break;
            }

            // MessageBoxImage has aliases of equal value: Warning matches the Exclamation case,
            // Hand and Stop match Error, and Asterisk matches Information.
            switch (Image)
            {
                case MessageBoxImage.Exclamation:
                    ImagePath = "..\\Resources/yellow-triangle.png";
                    break;
                case MessageBoxImage.Error:
                    ImagePath = "..\\Resources/red-triangle.png";
                    break;
                case MessageBoxImage.Information:
                    ImagePath = "..\\Resources\\Icon/info.ico";
                    break;
                case MessageBoxImage.Question:
                    ImagePath = "..\\Resources/tooltipIcon.png";
                    break;
                case MessageBoxImage.None:
                // None and any unlisted value fall back to the application icon.
                default:
                    ImagePath = "..\\Resources/Icon/ClearView.ico";
                    break;
            }

            //initialize the command
            this.ActionCommand =
                new RelayCommandWrapper<string>((resultString) =>
                    {
                        // Starts from the caller's default, so any string not matched below, such
                        // as "Abort", yields paramGroup.DefaultResult.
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
                        // Result is stored before DialogResult changes, so a listener on
                        // DialogResult already sees the chosen result.
                        Result = result;
                        DialogResult = true;
                    });
        }

        #region IDisposable
        private bool m_disposed;

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Nothing is owned that needs releasing; the flag only marks the instance as disposed.
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        /// <summary>
        /// IDisposable.Dispose for this class
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        #endregion //IDisposable
    }
}
