using System;
using System.Collections.Generic;
using System.Windows;

namespace WpfHairStudio
{
    /// <summary>
    /// A marked hair contour: its points normalised to the view (0..1), the hair-ends point the
    /// hairs grow toward, the hair roots covering it and the hairs grown from them.
    /// </summary>
    [Serializable]
    public class Contour : List<Point>
    {
        /// <summary>
        /// The hair-ends point, normalised to the view.
        /// </summary>
        public Point Direction;

        /// <summary>
        /// The mean of the points.
        /// </summary>
        public Point center;

        /// <summary>
        /// The hairs grown on this contour. Never null.
        /// </summary>
        public List<Hair> hairs = new List<Hair>();

        /// <summary>
        /// Pixel size of the view the contour was marked on.
        /// </summary>
        private double width, height;

        /// <summary>
        /// The hair roots, normalised like the points.
        /// </summary>
        private List<Point> roots = new List<Point>();

        /// <summary>
        /// Copies the points, so the caller may clear its list afterwards.
        /// </summary>
        public Contour(List<Point> points, Point direction, double width, double height) : base(points)
        {
            Direction = direction;
            this.width = width;
            this.height = height;
            for (int i = 0; i < Count; i++)
                center = new Point(center.X + this[i].X / Count, center.Y + this[i].Y / Count);
        }

        /// <summary>
        /// Even-odd test of a normalised point against the polygon.
        /// </summary>
        public bool isPointInsideContour(Point p)
        {
            bool inside = false;
            for (int i = 0, j = Count - 1; i < Count; j = i++)
            {
                if ((this[i].Y > p.Y) != (this[j].Y > p.Y) &&
                    p.X < (this[j].X - this[i].X) * (p.Y - this[i].Y) / (this[j].Y - this[i].Y) + this[i].X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// The points scaled to the given size.
        /// </summary>
        public List<Point> getContourGeometryForImage(Size size)
        {
            List<Point> scaled = new List<Point>();
            foreach (Point p in this)
                scaled.Add(new Point(p.X * size.Width, p.Y * size.Height));
            return scaled;
        }

        /// <summary>
        /// Sets the hair-ends point; the next generateHairs grows toward it.
        /// </summary>
        public void ChangeDirection(Point direction)
        {
            Direction = direction;
        }

        /// <summary>
        /// Places the hair roots on a grid over the bounding box, resolution.X by resolution.Y
        /// pixels of the view apart, keeping those inside the contour.
        /// </summary>
        public void GenerateRootsOfHairCovering(Vector resolution)
        {
            roots = new List<Point>();
            if (Count == 0) return;
            double xmin = double.MaxValue, xmax = double.MinValue, ymin = double.MaxValue, ymax = double.MinValue;
            foreach (Point p in this)
            {
                xmin = Math.Min(xmin, p.X); xmax = Math.Max(xmax, p.X);
                ymin = Math.Min(ymin, p.Y); ymax = Math.Max(ymax, p.Y);
            }
            double stepX = resolution.X / width;
            double stepY = resolution.Y / height;
            for (double y = ymin; y <= ymax; y += stepY)
                for (double x = xmin; x <= xmax; x += stepX)
                    if (isPointInsideContour(new Point(x, y)))
                        roots.Add(new Point(x, y));
        }

        /// <summary>
        /// Grows one hair of the given length (a fraction of the view) from each root toward the
        /// hair-ends point, bent to the side that sign gives. The control points lie along the
        /// direction in the view's pixels, the one Hair turns them by, so a hair keeps its shape
        /// on a view that isn't square.
        /// </summary>
        public void generateHairs(double length, int sign)
        {
            const double bend = 0.1;
            List<Hair> grown = new List<Hair>();
            foreach (Point root in roots)
            {
                Vector d = Direction - root;
                Vector unit = d;
                if (unit.Length > 0) unit.Normalize();
                Point tip = root + unit * length;
                double L = (tip - root).Length;
                Vector pixelDirection = new Vector(d.X * width, d.Y * height);
                Vector axis = pixelDirection;
                if (axis.Length > 0) axis.Normalize();
                Vector side = new Vector(-axis.Y, axis.X) * (sign * bend * L);
                Hair hair = new Hair();
                hair.SetPosition(root, root + axis * 0.25 * L + side, root + axis * 0.75 * L + side, tip, pixelDirection);
                grown.Add(hair);
            }
            hairs = grown;
        }
    }
}
