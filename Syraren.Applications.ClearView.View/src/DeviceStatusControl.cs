/*
 * Draws a small status icon for the NodeVM in the DataContext and shows it as the control's
 * Content. A coloured circle is chosen from the node's state. Drives then get an e-stop bar and a
 * black motion-state shape over it, and IP hubs get an "H" glyph. The control subscribes to the
 * node's PropertyChanged and OnDisposing events and redraws through UpdateContent when NodeState
 * or MotionState changes or the DataContext is swapped. The subscriptions are dropped when the
 * hosting window closes or when the node is disposed, whichever comes first; m_node is the state
 * all of these paths read and clear.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Globalization;

using System.ComponentModel;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// A UI element that displays the status of node.
    /// </summary>
    public class DeviceStatusControl : UserControl
    {
        // Constants.
        private const int SIZE = 16;
        /// <summary>
        /// RADIUS of 8 puts the circle's centre at (8, 8), so the circle fills the 0 to 16 box.
        /// </summary>
        private const int RADIUS = SIZE / 2;
        private const int BORDER_SIZE = 1;
        private const int OFFSET = 2;
        /// <summary>
        /// FONT_SIZE is 16 - 2 = 14; the hub label is drawn one point smaller, at 13.
        /// </summary>
        private const int FONT_SIZE = SIZE - OFFSET;

        // Paths used to draw the shape that represents the motion state.
        private const string BOTH_PATH_DATA = "M4 2 L0 6 L4 10 L4 8 L8 8 L8 10 L12 6 L8 2 L8 4 L4 4 Z";
		private const string POSITIVE_PATH_DATA = "M0 5 L5 5 L5 0 L7 0 L7 5 L12 5 L12 7 L7 7 L7 12 L5 12 L5 7 L0 7 Z";
		private const string NEGATIVE_PATH_DATA = "M0 5 L12 5 L12 7 L0 7 Z";
        private const string RECTANGLE_PATH_DATA = "M0 4 L12 4 L12 8 L0 8 Z";

		/// <summary>
		/// Parsed once and shared by every instance. All four paths span 0 to 12, and the helpers
		/// move a copy of them, never these shared geometries.
		/// </summary>
		private static readonly Geometry BOTH_PATH = Geometry.Parse(BOTH_PATH_DATA);
		private static readonly Geometry POSITIVE_PATH = Geometry.Parse(POSITIVE_PATH_DATA);
		private static readonly Geometry NEGATIVE_PATH = Geometry.Parse(NEGATIVE_PATH_DATA);
		private static readonly Geometry RECTANGLE_PATH = Geometry.Parse(RECTANGLE_PATH_DATA);

        // Colors.
		private static readonly Color RED = Color.FromRgb(255, 000, 000);
		private static readonly Color YELLOW = Color.FromRgb(255, 255, 000);
		private static readonly Color GREEN = Color.FromRgb(000, 255, 000);
		private static readonly Color BLUE = Color.FromRgb(012, 181, 237);
		private static readonly Color GRAY = Color.FromRgb(192, 192, 192);
		private static readonly Color BLACK = Color.FromRgb(000, 000, 000);
        /// <summary>
        /// Gray means no node is bound; blue marks an IP hub whatever its NodeState.
        /// </summary>
        private static readonly Color NULL_NODE_BACKGROUND_COLOR = GRAY;
        private static readonly Color IP_HUB_BACKGROUND_COLOR = BLUE;

        // Maps for getting the correct color for a given NodeState.
        private static readonly IDictionary<NodeState, Color> BACKGROUND_COLOR = new Dictionary<NodeState, Color>() {
			{ NodeState.Enabled, GREEN },
			{ NodeState.Disabled, YELLOW },
			{ NodeState.Shutdown, RED },
			{ NodeState.EStopAndEnabled, RED },
			{ NodeState.EStopAndDisabled, RED }
		};

        /// <summary>
        /// Only these two states get the bar. Both sit on a red circle, so the bar colour is what
        /// tells them apart.
        /// </summary>
        private static readonly IDictionary<NodeState, Color> ESTOP_RECTANGLE_COLOR = new Dictionary<NodeState, Color>()
        {
            { NodeState.EStopAndEnabled, GREEN },
            { NodeState.EStopAndDisabled, YELLOW }
        };

        // Maps for getting the correct shape for a given MotionState.
        private static readonly IDictionary<MotionState, Geometry> MOTION_STATE_PATH = new Dictionary<MotionState, Geometry>() {
			{ MotionState.Positve, POSITIVE_PATH },
			{ MotionState.Negative, NEGATIVE_PATH },
			{ MotionState.Both, BOTH_PATH }
		};

        //
        // Fields.
        //

        private NodeVM m_node;
        /// <summary>
        /// Hosting window, looked up once on Loaded; its Closed event triggers cleanup.
        /// </summary>
        private Window m_window;

        //
        // Constructors.
        //

        public DeviceStatusControl()
        {
            // Hook up event handlers.
            Loaded += Control_Loaded;
            // Catches node swaps made after construction.
            DataContextChanged += Control_DataContextChanged;

            // See if there is a node already available as our datacontext.
            m_node = DataContext as NodeVM;
            // Handles a DataContext already present at construction; later assignments go through
            // Control_DataContextChanged.
            if (m_node != null)
            {
                m_node.PropertyChanged += NodeVM_PropertyChanged;
                m_node.OnDisposing.AddHandler(Control_OnDisposing);
            }

            // Make sure content is up to date.
            UpdateContent();
        }

        //
        // Event handlers.
        //

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Hook up event handlers.
            if (sender is FrameworkElement element)
            {
                // Subscribing only once matters because Loaded can fire again when the control
                // re-enters the visual tree, and each extra run would stack another Closed
                // handler.
                m_window = Window.GetWindow(element);
                m_window.Closed += View_Closed;

                // We only need to run this code once after this control is completely loaded
                Loaded -= Control_Loaded;
            }
        }

        /// <summary>
        /// Clearing m_node here also means any UpdateContent still queued will draw the gray
        /// no-node icon.
        /// </summary>
        private void View_Closed(object sender, EventArgs e)
        {
            // We need to cleanup and make sure we don't leave dangling references to allow garbage collection.
            DataContextChanged -= Control_DataContextChanged;
            if (m_node != null)
            {
                m_node.PropertyChanged -= NodeVM_PropertyChanged;
                m_node.OnDisposing.RemoveHandler(Control_OnDisposing);
                m_node = null;
            }
            // Removes the Closed handler only when the sender is the tracked window.
            if (sender is FrameworkElement element && element.Equals(m_window))
            {
                m_window.Closed -= View_Closed;
            }
        }

        /// <summary>
        /// Callback method for DataContextChanged.
        /// </summary>
        private void Control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Direct casts: the DataContext must be a NodeVM or null, and any other value throws
            // InvalidCastException here.
            var oldDataContext = (NodeVM)e.OldValue;
            var newDataContext = (NodeVM)e.NewValue;

            // Remove our handlers
            if (oldDataContext != null)
            {
                // Unsubscribing from the old node keeps a replaced node from redrawing this
                // control or reaching it on dispose.
                oldDataContext.PropertyChanged -= NodeVM_PropertyChanged;
                oldDataContext.OnDisposing.RemoveHandler(Control_OnDisposing);

            }

            // Add our handlers
            if (newDataContext != null)
            {
                newDataContext.PropertyChanged += NodeVM_PropertyChanged;
                newDataContext.OnDisposing.AddHandler(Control_OnDisposing);
            }

            // Make changes
            m_node = newDataContext; 
            // m_node is assigned before the redraw is queued, so the redraw sees the new node; a
            // null node draws the gray icon.
            UpdateContent();
        }

        /// <summary>
        /// Callback method for INotifyPropertyChanged.
        /// </summary>
        public void NodeVM_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var property = args.PropertyName;
            // Only these two properties change the icon. Any other property the node raises is
            // ignored until one of these two changes.
            switch (property)
            {
                case nameof(NodeVM.NodeState):
                case nameof(NodeVM.MotionState):
                    UpdateContent();
                    break;
            }
        }

        /// <summary>
        /// Callback method for when a node is being disposed.
        /// </summary>
        public void Control_OnDisposing(object sender, EventArgs args)
        {
            // Cast sender to Node
            if (sender == null)
            {
                return;
            }

            // Senders that are not a NodeVM are ignored.
            var node = sender as NodeVM;
            if (node == null)
            {
                return;
            }

            // Remove our event handlers from the node first, as this is also a Dispose method.
            node.PropertyChanged -= NodeVM_PropertyChanged;
            // Handlers are removed from the disposing node even when it is no longer m_node.
            node.OnDisposing.RemoveHandler(Control_OnDisposing);

            // Set our node to null if it matches this node
            if (node.Equals(m_node))
            {
                // After this the control tracks nothing: it stops listening for DataContext
                // changes and window close. No redraw is requested, so the last icon stays on
                // screen.
                m_node = null;

                // Remove the rest
                DataContextChanged -= Control_DataContextChanged;
                if (m_window != null)
                {
                    m_window.Closed -= View_Closed;
                }
            }
        }

        /// <summary>
        /// Updates the contents of the UI to reflect the current state
        /// of the element this control is bound to.
        /// </summary>
        public void UpdateContent()
        {
            // All UI calls should be done asynchronously on the main thread to prevent lock-ups.
            Dispatcher.InvokeAsync(() =>
            {
                // Calculate all the drawing data.
                var group = new DrawingGroup();
                // The redraw runs later on the control's dispatcher thread, so UpdateContent can
                // be called from any thread, and m_node is read when this runs, not when it was
                // queued. Children draw in insertion order, so the background circle comes first
                // and the overlays land on top of it.
                AddBackgroundToDrawing(ref group);
                if (m_node != null)
                {
                    // Hubs get only the label. For drives, the bar and the motion shape may each
                    // add nothing for the current state.
                    if (!m_node.IsIpHub)
                    {
                        AddEStopRectangleToDrawing(ref group);
                        AddMotionStateToDrawing(ref group);
                    }
                    else
                    {
                        AddHubLabelToDrawing(ref group);
                    }
                }

                // Create the new image.
                var image = new DrawingImage(group);
                // Freezing makes the image immutable, so WPF does not need to track changes to it.
                image.Freeze();

                // The drawing is about 17 units wide, the 16-unit circle plus half the 1-unit pen
                // on each side. Stretch.Uniform scales it into a 14 x 14 image.
                Content = new Image
                {
                    Width = SIZE - OFFSET,
                    Height = SIZE - OFFSET,
                    Stretch = Stretch.Uniform,
                    Source = image
                };
            });
        }

        //
        // Private helper methods.
        //

        private void AddBackgroundToDrawing(ref DrawingGroup group)
        {
            // Get the background color for the current node state or set to gray if null.
            Color color;
            if (m_node == null)
            {
                color = NULL_NODE_BACKGROUND_COLOR;
            }
            else
            {
                // Check current node state
                if (m_node.IsIpHub)
                {
                    // IsIpHub is checked before NodeState, so a hub's state never changes its
                    // colour.
                    color = IP_HUB_BACKGROUND_COLOR;
                }
                else
                {
                    // The indexer has no fallback: every NodeState a drive can report must have an
                    // entry in BACKGROUND_COLOR, or this throws KeyNotFoundException.
                    color = BACKGROUND_COLOR[m_node.NodeState];
                }
            }

            // Create a new drawing using the calculated geometry, color, pen and brush, then add it to our group.
            var drawing = new GeometryDrawing(
                new SolidColorBrush(color),
                new Pen(Brushes.Black, BORDER_SIZE),
                new EllipseGeometry(new Point(RADIUS, RADIUS), RADIUS, RADIUS)
            );
            // A circle centred at (8, 8) with radius 8 and a 1-unit black outline.
            group.Children.Add(drawing);
        }

        private void AddEStopRectangleToDrawing(ref DrawingGroup group)
        {
            // Get the color for the rectangle and only draw it when needed.
            if (m_node != null)
            {
                // Any state outside ESTOP_RECTANGLE_COLOR draws no bar.
                if (ESTOP_RECTANGLE_COLOR.TryGetValue(m_node.NodeState, out Color color))
                {
                    // Clone the base path, then use a translation transform to move it.
                    var geometry = PathGeometry.CreateFromGeometry(RECTANGLE_PATH);
                    // Shifting by (2, 2) turns the path's 0 to 12 span into 2 to 14, which centres
                    // it inside the 16-unit circle.
                    geometry.Transform = new TranslateTransform(OFFSET, OFFSET);

                    // Create a new drawing using the calculated geometry, color, pen and brush, then add it to our group.
                    var drawing = new GeometryDrawing(
                        new SolidColorBrush(color),
                        new Pen(Brushes.Black, 0d),
                        geometry
                    );
                    // The zero-width pen leaves the bar filled with no outline.
                    group.Children.Add(drawing);
                }
            }
        }

        private void AddMotionStateToDrawing(ref DrawingGroup group)
        {
            // Get the motion state path geometry for the current motion state.
            if (m_node != null)
            {
                // The motion shape appears only in READY or NEEDS_ATTENTION; the red states show
                // none.
                if (m_node.NodeState == NodeState.Enabled || m_node.NodeState == NodeState.Disabled)
                {
                    // A MotionState with no entry in MOTION_STATE_PATH draws nothing.
                    if (MOTION_STATE_PATH.TryGetValue(m_node.MotionState, out Geometry path))
                    {
                        // Clone the base path, then use a translation transform to move it.
                        var geometry = PathGeometry.CreateFromGeometry(path);
                        // Same (2, 2) shift as the e-stop bar, applied to a copy of the shared
                        // path.
                        geometry.Transform = new TranslateTransform(OFFSET, OFFSET);

                        // Create a new drawing using the calculated geometry, color, pen and brush, then add it to our group.
                        var drawing = new GeometryDrawing(
                            new SolidColorBrush(BLACK),
                            new Pen(),
                            geometry
                        );
                        group.Children.Add(drawing);
                    }
                }
            }
        }

        /// <summary>
        /// The "H" is turned into geometry so it can join the same DrawingGroup as the shapes. It
        /// uses this control's font family, style, weight and stretch, at size 13, scaled by the
        /// control's current DPI.
        /// </summary>
        private void AddHubLabelToDrawing(ref DrawingGroup group)
        {
            // Create a new drawing using the calculated geometry, color, pen and brush, then add it to our group.
            // Source: https://stackoverflow.com/a/50578155
            Geometry geometry = new FormattedText(
                "H",
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FONT_SIZE - 1.0,
                Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip)
            .BuildGeometry(new Point(OFFSET + 1.0, -1.5));

            // BuildGeometry's origin of (3, -1.5) places the glyph slightly right of and above the
            // label's default position in the circle.
            var drawing = new GeometryDrawing(
                new SolidColorBrush(BLACK),
                new Pen(),
                geometry
            );
            group.Children.Add(drawing);
        }
    }
}
