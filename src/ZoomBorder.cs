using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WpfHairStudio
{
    /// <summary>
    /// A border whose child can be zoomed with the mouse wheel, moved by dragging with the left
    /// button, and put back with the right button.
    /// </summary>
    public class ZoomBorder : Border
    {
        /// <summary>
        /// When true, the right button does not reset the child.
        /// </summary>
        public bool disableRightClick = false;

        /// <summary>
        /// While true, the wheel, the drag and the right-button reset do nothing.
        /// </summary>
        public bool disableTemporarily = false;

        /// <summary>
        /// How much one wheel notch changes the scale.
        /// </summary>
        protected double zoomStep = 0.1;

        /// <summary>
        /// How many pixels one step of child_MouseWheel moves the child.
        /// </summary>
        private const double moveStep = 2;

        private UIElement child = null;
        private Point origin;
        private Point start;

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                if (value != null && value != Child)
                    Initialize(value);
                base.Child = value;
            }
        }

        private void Initialize(UIElement element)
        {
            child = element;
            TransformGroup group = new TransformGroup();
            group.Children.Add(new ScaleTransform());
            group.Children.Add(new TranslateTransform());
            child.RenderTransform = group;
            child.RenderTransformOrigin = new Point(0.0, 0.0);
            MouseWheel += child_MouseWheel;
            MouseLeftButtonDown += child_MouseLeftButtonDown;
            MouseLeftButtonUp += child_MouseLeftButtonUp;
            MouseMove += child_MouseMove;
            PreviewMouseRightButtonDown += child_PreviewMouseRightButtonDown;
        }

        private ScaleTransform GetScaleTransform()
        {
            return ((TransformGroup)child.RenderTransform).Children.OfType<ScaleTransform>().First();
        }

        private TranslateTransform GetTranslateTransform()
        {
            return ((TransformGroup)child.RenderTransform).Children.OfType<TranslateTransform>().First();
        }

        /// <summary>
        /// Puts the child back to no zoom and no move.
        /// </summary>
        private void Reset()
        {
            if (child == null) return;
            ScaleTransform st = GetScaleTransform();
            st.ScaleX = 1.0;
            st.ScaleY = 1.0;
            TranslateTransform tt = GetTranslateTransform();
            tt.X = 0.0;
            tt.Y = 0.0;
        }

        /// <summary>
        /// Zooms one step about a point of the child, in for delta &gt; 0; the point stays where
        /// it is on screen.
        /// </summary>
        private void ZoomAt(double delta, Point relative)
        {
            ScaleTransform st = GetScaleTransform();
            TranslateTransform tt = GetTranslateTransform();
            double zoom = delta > 0 ? zoomStep : -zoomStep;
            if (delta <= 0 && (st.ScaleX - zoomStep < 0.1 || st.ScaleY - zoomStep < 0.1))
                return;
            double absoluteX = relative.X * st.ScaleX + tt.X;
            double absoluteY = relative.Y * st.ScaleY + tt.Y;
            st.ScaleX += zoom;
            st.ScaleY += zoom;
            tt.X = absoluteX - relative.X * st.ScaleX;
            tt.Y = absoluteY - relative.Y * st.ScaleY;
        }

        /// <summary>
        /// One step of the arrow buttons: horizontal moves the child along X, vertical along Y
        /// (up for delta &gt; 0), and with neither it zooms about the child's centre.
        /// </summary>
        public void child_MouseWheel(double delta, bool horizontal, bool vertical)
        {
            if (child == null) return;
            TranslateTransform tt = GetTranslateTransform();
            double step = delta > 0 ? moveStep : -moveStep;
            if (horizontal)
                tt.X += step;
            if (vertical)
                tt.Y -= step;
            if (!horizontal && !vertical)
                ZoomAt(delta, new Point(child.RenderSize.Width / 2, child.RenderSize.Height / 2));
        }

        private void child_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (child == null || disableTemporarily) return;
            ZoomAt(e.Delta, e.GetPosition(child));
        }

        private void child_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (child == null || disableTemporarily) return;
            TranslateTransform tt = GetTranslateTransform();
            start = e.GetPosition(this);
            origin = new Point(tt.X, tt.Y);
            Cursor = Cursors.Hand;
            child.CaptureMouse();
        }

        private void child_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (child == null) return;
            child.ReleaseMouseCapture();
            Cursor = Cursors.Arrow;
        }

        private void child_MouseMove(object sender, MouseEventArgs e)
        {
            if (child == null || !child.IsMouseCaptured) return;
            if (disableTemporarily)
            {
                child.ReleaseMouseCapture();
                return;
            }
            TranslateTransform tt = GetTranslateTransform();
            Vector v = start - e.GetPosition(this);
            tt.X = origin.X - v.X;
            tt.Y = origin.Y - v.Y;
        }

        private void child_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (disableRightClick || disableTemporarily) return;
            Reset();
        }
    }

    /// <summary>
    /// A ZoomBorder that zooms by a larger step per wheel notch, for small canvases.
    /// </summary>
    public class ZoomBorderFast : ZoomBorder
    {
        public ZoomBorderFast()
        {
            zoomStep = 0.4;
        }
    }
}
