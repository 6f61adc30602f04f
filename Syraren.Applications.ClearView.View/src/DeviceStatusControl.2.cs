/*
 * Draws a node's status as a small icon: a circle colored by node state, a bar for the e-stop
 * acknowledged and recovering states, and a black motion glyph when the node is ready or moving.
 * The control follows the NodeVM in its DataContext, subscribing to its PropertyChanged and
 * redrawing when NodeState or MotionState changes or when the context is replaced. Redraws are
 * queued on the dispatcher, which lets property changes start them from any thread. Subscriptions
 * are removed when the hosting window closes, and that window can only be reached after the
 * control has loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Syraren.Applications.ClearView.ViewModel.Node;

namespace Syraren.Applications.ClearView.View
{
    public class DeviceStatusControl : UserControl
    {
        private const int SIZE = 16;
        /// <summary>
        /// The circle is centered at (8,8) with radius 8, so it covers 0 to 16 on each axis.
        /// </summary>
        private const int RADIUS = 8;
        private const int BORDER_SIZE = 1;
        /// <summary>
        /// Every glyph path lies in a 12-unit box, so shifting it by 2 places it at 2 to 14,
        /// centered inside the 16-unit circle.
        /// </summary>
        private const int OFFSET = 2;
        /// <summary>
        /// Used as the image's width and height, so Stretch.Uniform scales the 16-unit drawing down
        /// to 14 units.
        /// </summary>
        private const int FONT_SIZE = 14;

        /// <summary>
        /// All four paths use the 0 to 12 coordinate box that OFFSET relies on.
        /// </summary>
        private const string BOTH_PATH_DATA = "M4 2 L0 6 L4 10 L4 8 L8 8 L8 10 L12 6 L8 2 L8 4 L4 4 Z";
        private const string POSITIVE_PATH_DATA = "M0 5 L5 5 L5 0 L7 0 L7 5 L12 5 L12 7 L7 7 L7 12 L5 12 L5 7 L0 7 Z";
        private const string NEGATIVE_PATH_DATA = "M0 5 L12 5 L12 7 L0 7 Z";
        private const string RECTANGLE_PATH_DATA = "M0 4 L12 4 L12 8 L0 8 Z";
        private static readonly Geometry BOTH_PATH = Geometry.Parse(BOTH_PATH_DATA);
        private static readonly Geometry POSITIVE_PATH = Geometry.Parse(POSITIVE_PATH_DATA);
        private static readonly Geometry NEGATIVE_PATH = Geometry.Parse(NEGATIVE_PATH_DATA);
        private static readonly Geometry RECTANGLE_PATH = Geometry.Parse(RECTANGLE_PATH_DATA);

        private static readonly Color RED = Color.FromRgb(255, 0, 0);
        private static readonly Color YELLOW = Color.FromRgb(255, 255, 0);
        private static readonly Color GREEN = Color.FromRgb(0, 255, 0);
        private static readonly Color GRAY = Color.FromRgb(192, 192, 192);
        private static readonly Color BLACK = Color.FromRgb(0, 0, 0);

        private NodeVM m_node;

        private static readonly Color NULL_NODE_BACKGROUND_COLOR = GRAY;
        /// <summary>
        /// This map has no fallback, so the indexer in AddBackgroundToDrawing throws for any
        /// NodeState that is not listed here.
        /// </summary>
        private static readonly IDictionary<NodeStateEnum, Color> BACKGROUND_COLOR = new Dictionary<NodeStateEnum, Color> { { NodeStateEnum.READY, GREEN }, { NodeStateEnum.MOVING, YELLOW }, { NodeStateEnum.ESTOPPED, RED }, { NodeStateEnum.ESTOP_ACKNOWLEDGED, RED }, { NodeStateEnum.ESTOP_RECOVERING, RED } };
        /// <summary>
        /// Only these two states get a bar, so ESTOPPED shows a plain red circle.
        /// </summary>
        private static readonly IDictionary<NodeStateEnum, Color> ESTOP_RECTANGLE_COLOR = new Dictionary<NodeStateEnum, Color> { { NodeStateEnum.ESTOP_ACKNOWLEDGED, GREEN }, { NodeStateEnum.ESTOP_RECOVERING, YELLOW } };
        /// <summary>
        /// Any MotionState that is not listed draws no glyph.
        /// </summary>
        private static readonly IDictionary<MotionStateEnum, Geometry> MOTION_STATE_PATH = new Dictionary<MotionStateEnum, Geometry> { { MotionStateEnum.POSITIVE, POSITIVE_PATH }, { MotionStateEnum.NEGATIVE, NEGATIVE_PATH }, { MotionStateEnum.BOTH, BOTH_PATH } };

        public DeviceStatusControl()
        {
            // Add load handler to subscribe to main window closed event which we don't have until after loaded
            Loaded += DeviceStatusControl_Loaded;

            // Bind to data context updates
            DataContextChanged += DeviceStatusControl_DataContextChanged;

            // Subscribe to initial/current data context
            m_node = DataContext as NodeVM;
            // A context that is already present at construction is picked up here, and later ones
            // arrive through DataContextChanged.
            if (m_node != null)
            {
                m_node.PropertyChanged += NodeVM_PropertyChanged;
            }

            // With no node, this queues a plain gray circle.
            UpdateContent();
        }

        private void DeviceStatusControl_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                // Get understanding for whether or not the window has been closed
                Window.GetWindow(frameworkElement).Closed += View_Closed;
                // Unhooking after the first load stops a reload from attaching a second Closed
                // handler.
                Loaded -= DeviceStatusControl_Loaded;
            }
        }

        private void View_Closed(object sender, EventArgs e)
        {
            DataContextChanged -= DeviceStatusControl_DataContextChanged;
            if (m_node != null)
            {
                m_node.PropertyChanged -= NodeVM_PropertyChanged;
                m_node = null;
            }

            // The sender here is the Window itself, and GetWindow returns that same window.
            FrameworkElement frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                Window.GetWindow(frameworkElement).Closed -= View_Closed;
            }
        }

        private void DeviceStatusControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribe to old data context
            NodeVM oldNode = (NodeVM)e.OldValue;
            if (oldNode != null)
            {
                // Unhooking the old node stops it from redrawing this control with the new node's
                // state.
                oldNode.PropertyChanged -= NodeVM_PropertyChanged;
            }

            // Subscribe to current data context
            NodeVM newNode = (NodeVM)e.NewValue;
            if (newNode != null)
            {
                newNode.PropertyChanged += NodeVM_PropertyChanged;
            }

            // m_node must be set before UpdateContent, because the queued drawing reads m_node
            // when it runs, not when it is queued.
            m_node = newNode;
            UpdateContent();
        }

        public void NodeVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Update content when these properties are changed
            switch (args.PropertyName)
            {
                // Only these two properties affect the drawing, and all other change notifications
                // are ignored.
                case "NodeState":
                case "MotionState":
                    UpdateContent();
                    break;
            }
        }

        /// <summary>
        /// Updates the content of this UserControl to be an image drawing of the node state and motion state
        /// </summary>
        public void UpdateContent()
        {
            // Each call queues its own redraw, and because each one reads the current m_node, a
            // burst of changes all end up showing the latest state.
            Dispatcher.InvokeAsync(new Action(() =>
            {
                DrawingGroup drawing = new DrawingGroup();
                // Order matters: the background is drawn first, then the bar and the glyph on top
                // of it.
                AddBackgroundToDrawing(ref drawing);
                AddEStopRectangleToDrawing(ref drawing);
                AddMotionStateToDrawing(ref drawing);
                DrawingImage drawingImage = new DrawingImage(drawing);
                // Freezing makes the image immutable, so it cannot be modified once shown.
                drawingImage.Freeze();
                Image image = new Image();
                image.Width = FONT_SIZE;
                image.Height = FONT_SIZE;
                image.Stretch = Stretch.Uniform;
                image.Source = drawingImage;
                Content = image;
            }));
        }

        private void AddBackgroundToDrawing(ref DrawingGroup group)
        {
            Color color = m_node == null ? NULL_NODE_BACKGROUND_COLOR : BACKGROUND_COLOR[m_node.NodeState];
            GeometryDrawing circleGeometryDrawing = new GeometryDrawing(
                new SolidColorBrush(color),
                new Pen(Brushes.Black, BORDER_SIZE),
                new EllipseGeometry(new Point(RADIUS, RADIUS), RADIUS, RADIUS));
            group.Children.Add(circleGeometryDrawing);
        }

        private void AddEStopRectangleToDrawing(ref DrawingGroup group)
        {
            Color color;
            if (m_node != null && ESTOP_RECTANGLE_COLOR.TryGetValue(m_node.NodeState, out color))
            {
                // CreateFromGeometry gives a new PathGeometry, so setting Transform leaves the
                // shared static geometry unchanged.
                PathGeometry pathGeometry = PathGeometry.CreateFromGeometry(RECTANGLE_PATH);
                // After the shift, the bar spans x 2 to 14 and y 6 to 10, across the middle of the
                // circle.
                pathGeometry.Transform = new TranslateTransform(OFFSET, OFFSET);

                GeometryDrawing geometryDrawing = new GeometryDrawing(
                    new SolidColorBrush(color),
                    new Pen(Brushes.Black, 0),
                    pathGeometry
                );
                group.Children.Add(geometryDrawing);
            }
        }

        private void AddMotionStateToDrawing(ref DrawingGroup group)
        {
            if (m_node != null)
            {
                // The e-stop states show the bar instead of a motion glyph, so the two never
                // overlap.
                if (m_node.NodeState == NodeStateEnum.READY || m_node.NodeState == NodeStateEnum.MOVING)
                {
                    Geometry geometry;
                    if (MOTION_STATE_PATH.TryGetValue(m_node.MotionState, out geometry))
                    {
                        PathGeometry pathGeometry = PathGeometry.CreateFromGeometry(geometry);
                        pathGeometry.Transform = new TranslateTransform(OFFSET, OFFSET);

                        GeometryDrawing geometryDrawing = new GeometryDrawing(
                            new SolidColorBrush(BLACK),
                            new Pen(),
                            pathGeometry
                        );
                        group.Children.Add(geometryDrawing);
                    }
                }
            }
        }
    }
}
