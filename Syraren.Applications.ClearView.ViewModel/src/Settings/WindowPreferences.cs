/*
 * Stores one named window's top, left, height and width, and adjusts them against the current
 * displays. SizeToFit caps the size at the virtual screen size. MoveIntoView moves the window to
 * the top edge of the primary screen, centred horizontally, when its centre or its title bar lies
 * off every screen. Both methods write the backing fields directly, so neither raises
 * PropertyChanged. MoveIntoView uses the current width and height, so calling SizeToFit first
 * changes where the window ends up.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.ComponentModel;
using Point = System.Drawing.Point;

namespace Syraren.Applications.ClearView.ViewModel.Settings
{
    public class WindowPreferences : ObservableObject, Utilities.Persistence.ISerializable
    {
        public WindowPreferences()
        {
            ApplyDefaults();
        }

        /// <summary>
        /// Sets the fields directly without running ApplyDefaults, so no change notifications are
        /// raised and the name is stored exactly as given.
        /// </summary>
        public WindowPreferences(string name, double top, double left, double height, double width)
        {
            m_formName = name;
            m_windowTop = top;
            m_windowLeft = left;
            m_windowHeight = height;
            m_windowWidth = width;
        }

        [MemberNotNull(nameof(m_formName))]
        public void ApplyDefaults()
        {
            FormName = string.Empty;

            // All four dimensions default to NaN; any comparison with NaN is false, so SizeToFit
            // leaves such values unchanged.
            WindowTop = double.NaN;
            WindowLeft = double.NaN;
            WindowHeight = double.NaN;
            WindowWidth = double.NaN;
        }

        public void SizeToFit()
        {
            // For example, a saved height of 2000 on a virtual screen 1080 high becomes 1080;
            // values that already fit are kept.
            if (m_windowHeight > SystemParameters.VirtualScreenHeight)
            {
                m_windowHeight = SystemParameters.VirtualScreenHeight;
            }

            if (m_windowWidth > SystemParameters.VirtualScreenWidth)
            {
                m_windowWidth = SystemParameters.VirtualScreenWidth;
            }
        }

        public void MoveIntoView()
        {
            // For example, left 100, width 800, top 50 and height 600 give a centre test point of
            // (500, 350) and a title bar test point of (500, 50); the int casts drop any fraction.
            var positionCheck = new Point((int) (m_windowLeft + m_windowWidth / 2), (int) (m_windowTop + m_windowHeight / 2));
            var titleBarCheck = new Point((int) (m_windowLeft + m_windowWidth / 2), (int) m_windowTop);

            var positionCheckInScreen = false;
            var titleBarCheckInScreen = false;
            
            foreach(var screen in Screen.AllScreens)
            {
                // A point counts as visible if any one screen contains it, so a window spanning
                // two monitors passes as long as each test point is on some screen.
                positionCheckInScreen |= screen.Bounds.Contains(positionCheck);
                titleBarCheckInScreen |= screen.Bounds.Contains(titleBarCheck);
            }

            if (!positionCheckInScreen || !titleBarCheckInScreen)
            {
                // For example, a primary screen 1920 wide and a window 800 wide give left 560; top
                // becomes 0, so the title bar sits at the top of the primary screen.
                m_windowLeft = SystemParameters.PrimaryScreenWidth / 2 - m_windowWidth / 2;
                m_windowTop = 0;
            }
        }

        #region ISettings Properties

        public string FormName
        {
            get => m_formName;
            [MemberNotNull(nameof(m_formName))]
            set => SetProperty(ref m_formName, value);
        }
        
        public double WindowTop { get => m_windowTop; set => SetProperty(ref m_windowTop, value); }

        public double WindowLeft { get => m_windowLeft; set => SetProperty(ref m_windowLeft, value); }

        public double WindowHeight { get => m_windowHeight; set => SetProperty(ref m_windowHeight, value); }

        public double WindowWidth { get => m_windowWidth; set => SetProperty(ref m_windowWidth, value); }

        #endregion

        #region Private Members
        private string m_formName;
        private double m_windowTop;
        private double m_windowLeft;
        private double m_windowHeight;
        private double m_windowWidth;
        #endregion
    }
}
