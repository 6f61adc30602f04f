/*
 * Chart control that adds no behavior of its own to SimpleScopeBase; its constructor only builds
 * the declared visual content.
 */
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting;
using SciChart.Data.Model;
using SciChart.Drawing.Rasterizing;
using Syraren.Utilities.MvvmToolKit;
using Point = System.Windows.Point;
using Timer = System.Timers.Timer;
using UserControl = System.Windows.Controls.UserControl;

namespace Syraren.Controls.Scope
{
    /// <summary>
    /// Interaction logic for SimpleScope.xaml
    /// </summary>
    public partial class SimpleScope : SimpleScopeBase
    {
        /// <summary>
        /// The SimpleScopeBase constructor runs before this body, so base setup finishes before the
        /// declared content is built.
        /// </summary>
        public SimpleScope()
        {
            InitializeComponent();
        }
    }
}
