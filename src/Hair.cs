/*
 * Represents one hair as a cubic Bézier curve from its root to its tip, drawn as a WPF Path on a
 * canvas. SetPosition stores the four points, in coordinates that Resize later multiplies by a
 * pixel size, together with a general direction. It converts the control points and the tip into a
 * local frame, rotated so that the direction lies along the positive x axis. Resize scales that
 * local curve, builds the Path on first use, places it at the scaled root and rotates it back by
 * the direction angle. The SetPositionP methods and Reset edit the built curve, so they act only
 * after Resize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WpfHairStudio
{
    /// <summary>
    /// The WPF drawing objects are marked NonSerialized, so a deserialized hair keeps its points
    /// and direction but has no Path until Resize builds one.
    /// </summary>
    [Serializable()]
    public class Hair
    {
        private static Random r = new Random();

        /// <summary>
        /// Holds the root, first control point, second control point and tip, in the fractional
        /// coordinates that Resize scales by the canvas size.
        /// </summary>
        public Point[] hairPoints;
        [NonSerialized()]
        public BezierSegment  besierCurveDrawing;
        public Vector Direction;
        /// <summary>
        /// Holds the angle of GeneralDirection in degrees; updatePoints and every Resize recompute
        /// it.
        /// </summary>
        public double directionAngle=0;
        /// <summary>
        /// Holds the last size passed to Resize, which the SetPositionP methods multiply by so that
        /// edits match the current scale; it starts at (1,1).
        /// </summary>
        public Size currentSize = new Size(1, 1);
        public double currentHairPixelsInLength;
        [NonSerialized()]
        public System.Windows.Shapes.Path pathFigure;
        /// <summary>
        /// Holds the scaled curve from the latest Resize, so that Reset can return to it after
        /// later edits.
        /// </summary>
        [NonSerialized()]
        private BezierSegment original;
        [NonSerialized()]
        private RotateTransform rotationMatrix;

        public Vector GeneralDirection;
        /// <summary>
        /// Holds local-frame offsets: entries 0 and 1 are the control points relative to the root,
        /// rotated by minus the direction angle, and entry 2 is the tip as (root-to-tip distance,
        /// 0).
        /// </summary>
        private Point[] hairpointsDel;

        public System.Windows.Shapes.Path getPathFigure()
        {
            return pathFigure;
        }

        public Hair()
        {
        }

        /// <summary>
        /// Allocates four points that all sit at (0,0), so the root-to-tip distance stays zero
        /// until SetPosition supplies real points.
        /// </summary>
        public Hair(int hairlengthInPixels=15)
        {
            currentHairPixelsInLength = hairlengthInPixels;
            hairPoints = new Point[4];
        }

        private void updatePoints(Point p0, Point p1, Point p2, Point p3)
        {
            hairPoints = new Point[4];
            hairPoints[0] = p0;
            hairPoints[1] = p1;
            hairPoints[2] = p2;
            hairPoints[3] = p3;

            hairpointsDel = new Point[3];
            // For example, with GeneralDirection (0,1), Atan2(1,0) gives 90 degrees; rotating by
            // -90 then turns a root-to-control offset of (0,0.1) into (0.1,0), which lies on the
            // local x axis.
            directionAngle = Math.Atan2(GeneralDirection.Y, GeneralDirection.X) * 180.0 / Math.PI;
            rotationMatrix = new RotateTransform(-directionAngle);
            for (int i = 0; i < 3; i++)
            {
                hairpointsDel[i] = rotationMatrix.Transform((Point)(hairPoints[i + 1] - hairPoints[0]));
            }
            
            // This overwrites the rotated tip, so the tip always lies on the local x axis at the
            // root-to-tip distance. Only the two control points keep their own rotated offsets.
            hairpointsDel[2] =new Point((hairPoints[3] - hairPoints[0]).Length,0);
       }

        public void Resize(Size s, int picNo=0)
        {
            currentSize = s;
            // Invoke runs the block synchronously on the UI thread that owns the WPF objects, so
            // Resize returns only after the curve has been built and placed.
            ImageControl.Current.Dispatcher.Invoke(() =>
            {
                // Worked example: size (1000,800), root (0.5,0.5), tip (0.5,0.6), direction (0,1).
                // hairpointsDel[2] is (0.1,0) and scales to Point3 (100,0). The Path sits at left
                // 500 and top 400, and the 90-degree render rotation turns (100,0) into (0,100),
                // so the hair is drawn 100 pixels straight down.
                ScaleTransform t = new ScaleTransform(s.Width, s.Height);
                
                if (pathFigure == null)
                {
                    // The figure's StartPoint stays at (0,0), so the curve starts at the Path's
                    // own origin, which SetLeft and SetTop below move to the scaled root.
                    PathFigure g = new PathFigure();
                    PathGeometry y = new PathGeometry();
                    pathFigure = new System.Windows.Shapes.Path();
                    besierCurveDrawing = new BezierSegment();
                    original = new BezierSegment();

                    //Set figure
                    besierCurveDrawing.IsStroked = true;
                    g.IsClosed = false;
                    g.Segments.Add(besierCurveDrawing);

                    //Link Figure
                    y.Figures.Add(g);
                    pathFigure.Data = y;

                    if (hairpointsDel == null)
                    {
                        hairpointsDel = new Point[3];
                        directionAngle = Math.Atan2(GeneralDirection.Y, GeneralDirection.X) * 180.0 / Math.PI;
                        rotationMatrix = new RotateTransform(-directionAngle);
                        double hairlength = (hairPoints[3] - hairPoints[0]).Length;
                        // The control points are taken from hairPoints relative to the root, as in
                        // updatePoints.
                        for (int i = 0; i < 2; i++)
                        {
                            hairpointsDel[i] = rotationMatrix.Transform((Point)(hairPoints[i + 1] - hairPoints[0]));
                        }
                        hairpointsDel[2] = new Point(hairlength, 0);
                    }
                }
                original.Point1 = t.Transform(hairpointsDel[0]);
                original.Point2 = t.Transform(hairpointsDel[1]);
                original.Point3 = t.Transform(hairpointsDel[2]);


                besierCurveDrawing.Point1 =  original.Point1;
                besierCurveDrawing.Point2 =  original.Point2;
                besierCurveDrawing.Point3 =  original.Point3;

                Canvas.SetLeft(pathFigure, hairPoints[0].X * s.Width);
                Canvas.SetTop(pathFigure, hairPoints[0].Y * s.Height);

                directionAngle = Math.Atan2(GeneralDirection.Y, GeneralDirection.X) * 180.0 / Math.PI;
                // Rotating by plus the angle undoes the minus-angle rotation of the local frame.
                // The rotation turns about the Path's origin, which is the root.
                pathFigure.RenderTransform = new RotateTransform(directionAngle);
            });
        }

        /// <summary>
        /// Reads original, which only Resize creates, so Reset needs at least one earlier Resize.
        /// </summary>
        public void Reset()
        {
            besierCurveDrawing.Point1 = original.Point1;
            besierCurveDrawing.Point2 = original.Point2;
            besierCurveDrawing.Point3 = original.Point3;
        }

        /// <summary>
        /// GeneralDirection is set first, because updatePoints reads it to compute the angle.
        /// </summary>
        public void SetPosition(Point root, Point control1, Point control2, Point tip,Vector GeneralDirection)
        {
            this.GeneralDirection = GeneralDirection;
            updatePoints(root,control1,control2,tip);
        }

        public void SetPositionP1(Point delp1)
        {
            if (besierCurveDrawing != null)
            {
                try
                {
                    Point p;
                    // The control point is given as fractions of the hair length. For example,
                    // with delp1 (0.5,0.2), length 0.1 and size (1000,800), the result is (50,16)
                    // pixels in the local frame: 50 along the hair and 16 to its side.
                    p = new Point(hairpointsDel[2].X*delp1.X * currentSize.Width, hairpointsDel[2].X*delp1.Y * currentSize.Height);
                    besierCurveDrawing.Point1 = p;
                }
                catch (Exception e)
                {
                }
            }
            
        }
        public void SetPositionP2(Point delp2)
        {
            if (besierCurveDrawing != null)
            {
                try
                {
                    Point p;

                    p = new Point(hairpointsDel[2].X * delp2.X * currentSize.Width, hairpointsDel[2].X * delp2.Y * currentSize.Height);
                    besierCurveDrawing.Point2 = p;
                }
                catch (Exception e)
                {
                }
            }
            
        }
        public void SetPositionP3(Point p3)
        {
            if (besierCurveDrawing != null)
            {
                try
                {
                    // X uses 1 - p3.X, so a p3.X of 0 keeps the full root-to-tip distance and 0.25
                    // pulls the tip in to three quarters of it. Y moves the tip sideways.
                    Point p = new Point(hairpointsDel[2].X * (1-p3.X) * currentSize.Width, hairpointsDel[2].X * p3.Y*currentSize.Height);
                    besierCurveDrawing.Point3 = p;
                }
                catch (Exception e)
                {
                }
            }
            
        }

        public void SetPositionP3By(double d)
        {
            if (besierCurveDrawing != null)
            {
                try
                {
                    // Moves the tip by d pixels along the local x axis, which is along the hair
                    // once the Path is rotated. Repeated calls add up until Reset.
                    besierCurveDrawing.Point3 = new Point(besierCurveDrawing.Point3.X+d, besierCurveDrawing.Point3.Y);
                }
                catch (Exception e)
                {
                }
            }
            
        }

        public Hair Clone()
        {
            // Copies only the points and the direction through SetPosition; the clone has no Path
            // or size until Resize is called on it.
            Hair h = new Hair();
            h.SetPosition(hairPoints[0], hairPoints[1], hairPoints[2], hairPoints[3], new Vector(GeneralDirection.X, GeneralDirection.Y));
            return h;
        }
    }
}
