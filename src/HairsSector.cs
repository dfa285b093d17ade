/*
 * Holds the hairs drawn over one polygonal area of one picture, where picNo selects the canvas in
 * HairAreaManager.ctrl that receives their Paths. Hairs are grouped into NoDivisions lists in
 * samples, and the color, thickness, curvature, length and reset operations walk every list and
 * then refresh the layout. The Area-based constructor fills samples through RegenerateContourHairs
 * and keeps a shuffled flat copy, AllHairsArranged, whose order changeTotalHairCountTo follows
 * when showing or hiding hairs. The file-based constructor reads a point list, computes the
 * polygon's area, bounds and boundary samples, fills samples with empty hairs, and starts a timer
 * whose DisplayThread adds them to the canvas once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WpfHairStudio
{
    public class HairsSector:IDisposable
    {
        /// <summary>
        /// This Random is shared by every sector; RegenerateContourHairs locks on it around each
        /// use.
        /// </summary>
        private static Random r = new Random();
        /// <summary>
        /// The Area-based constructor multiplies the requested maximum by this factor, so a maximum
        /// of 100 becomes 250.
        /// </summary>
        private static double maxMultiplier = 2.5;
        /// <summary>
        /// Sets the number of lists in samples; it is static, so a change applies to every sector
        /// built afterwards.
        /// </summary>
        public static int NoDivisions = 45;

        /// <summary>
        /// Hairs per FU, the factor applied to every requested hair count in
        /// changeTotalHairCountTo.
        /// </summary>
        public static double HairsPerFU = 1;

        /// <summary>
        /// In the Area-based constructor, hair k goes into list k % NoDivisions. ChangeHairColor
        /// gives each list its own shade.
        /// </summary>
        public List<Hair>[] samples;
        /// <summary>
        /// Holds the polygon in pixels, after the fractional input has been multiplied by the width
        /// and height.
        /// </summary>
        public List<Point> area;
        private Vector[] GravityVector;
        /// <summary>
        /// Holds the polygon's bounding box truncated to int; only the file-based constructor sets
        /// it, and RandomPoint draws from it.
        /// </summary>
        public int xmin, xmax, ymin, ymax;
        public string AreaName;

        private int noGraftsPerSqCmArea;
        
        private static double HairArrangementSensitivity = 0.1;
        private int AreaOfRegion;
        private int NoOfHairsPerDivision, HairCount = 0, MinHairCount = 0, MaxHairCount = 0;
        private int picNo, areaNo;
        private DispatcherTimer timer;
        /// <summary>
        /// DisplayThread does its work only while this is true, and clears it afterwards.
        /// </summary>
        public bool hasBeenUpdated = true;
        double width, height;
        int prevLevelNo = 0;
        int prevnoHairs = 0;
        private Point[] MinsSubArea;
        private Point[] MaxsSubArea;
        private System.Windows.Media.PathGeometry[] UIElement;
        private bool[] SamplesVisible;
        private List<int> randomIndexes;
        private List<Hair> AllHairsArranged = new List<Hair>();
        /// <summary>
        /// Holds how many leading entries of AllHairsArranged the last changeTotalHairCountTo call
        /// asked to show, after scaling by HairsPerFU.
        /// </summary>
        private int prevHairCount=0;

        public HairsSector(int pic, int areano, string filename, Vector[] GravityVector, int HairCount,
            int minHairCount, int maxHairCount, int noGraftsPerSqCmArea,int Width, int Height)
        {
            width = Width;
            height = Height;
            picNo = pic;
            areaNo = areano;
            AreaName = Path.GetFileNameWithoutExtension(filename);
            this.GravityVector = GravityVector;

            // Example: a maximum of 100 becomes 220. Then NoOfHairsPerDivision is ceil(220/45) =
            // 5, so samples holds 225 hairs.
            maxHairCount = (int)Math.Ceiling(2.2*maxHairCount);
            MaxHairCount = maxHairCount;
            MinHairCount = minHairCount;

            this.noGraftsPerSqCmArea = noGraftsPerSqCmArea;

            area = ImageControl.ReadFromBinaryFile<List<Point>>(filename);
            for (int i = 0; i < area.Count; i++)  area[i] = new Point(area[i].X * Width, area[i].Y * Height);
            // This is the shoelace formula over consecutive point pairs; the closing edge counts
            // only if the last point repeats the first. For the square
            // (0,0),(10,0),(10,10),(0,10),(0,0), the terms sum to -200, and halving and taking the
            // absolute value gives 100.
            AreaOfRegion = (int)Math.Abs(area.Take(area.Count - 1).Select((p, i) => (area[i + 1].X - p.X) * (area[i + 1].Y + p.Y)).Sum() / 2);
            xmin = (int)area.Min(x => x.X);
            xmax = (int)area.Max(x => x.X);
            ymin = (int)area.Min(x => x.Y);
            ymax = (int)area.Max(x => x.Y);
            // The ceiling makes NoDivisions times this count at least maxHairCount.
            NoOfHairsPerDivision = (int)Math.Ceiling((double)maxHairCount / NoDivisions);
            samples = new List<Hair>[NoDivisions];

            MinsSubArea = new Point[MaxHairCount];
            MaxsSubArea = new Point[MaxHairCount];
            int sel = 0;
            Vector direction = new Vector(1, 0);
            // The ray direction depends on the picture: picture 0 casts down and to the right,
            // picture 2 straight down, and any other picture along +x.
            if (picNo == 0) {
                direction = new Vector(0.707,0.707);
            }
            if (picNo == 2)
            {
                direction = new Vector(0, 1);
            }
            double step = 5;
            // Walks the boundary and places MinsSubArea[i] every 5 pixels along the current edge.
            // When the next step would reach the edge's end, the loop moves to the next edge
            // (wrapping by modulo) and retries the same i. An edge of length 12 gets points at 5
            // and 10; edges of 5 pixels or less get none.
            for(int i=0;i<MaxHairCount;i++)
            {
                
                Vector v = area[(sel + 1) % area.Count] - area[sel % area.Count];
                if (step < v.Length)
                {
                    v.Normalize();
                    MinsSubArea[i] = area[sel % area.Count] + Vector.Multiply(v, step);
                    step += 5;
                }
                else
                {
                    sel++;
                    step = 5;
                    i--;
                    continue;
                }



                bool found = false;
                // Casts the ray from the sample and takes the hit on the first edge, in list
                // order, that the ray crosses; this is not necessarily the nearest edge. The edge
                // carrying the sample is skipped, as it would give distance 0.
                for (int ps = 0; ps < area.Count - 1; ps++)
                {
                    if (ps == sel % area.Count ) continue;

                    double? dist = GetRayToLineSegmentIntersection(MinsSubArea[i], direction, area[ps], area[ps + 1]);
                    if (dist != null)
                    {
                        MaxsSubArea[i] = MinsSubArea[i] + Vector.Multiply(direction, (double)dist);
                        found = true;
                        break;
                    }
                }
                // If no edge lies ahead, the reverse direction is tried; if neither direction hits
                // an edge, MaxsSubArea[i] keeps its default of (0,0).
                if (!found)
                {
                    for (int ps = 0; ps < area.Count - 1; ps++)
                    {
                        if (ps == sel % area.Count) continue;

                        double? dist = GetRayToLineSegmentIntersection(MinsSubArea[i], Vector.Multiply(direction, -1), area[ps], area[ps + 1]);
                        if (dist != null)
                        {
                            MaxsSubArea[i] = MinsSubArea[i] + Vector.Multiply(Vector.Multiply(direction, -1), (double)dist);
                            found = true;
                            break;
                        }
                    }
                }
            }

            // Every division receives NoOfHairsPerDivision hairs made by the parameterless
            // constructor, which have no points and no Path.
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = new List<Hair>();
                for(int j = 0; j < NoOfHairsPerDivision; j++)
                {
                    
                    Hair h = new Hair();
                    samples[i].Add(h);
                }
            }
            // This DispatcherTimer overload starts the timer at once; it calls DisplayThread every
            // 500 ms on the main control's dispatcher.
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, DisplayThread, HairTransplantMainControl.Current.Dispatcher);
        }
        public HairsSector(Area areaOfStyle,int pic, int areano, int maxHairCount, double Width, double Height,bool MakeHairVisibleFromStart=false)
        {
            width = Width;
            height = Height;
            picNo = pic;
            areaNo = areano;

            // Example: a maximum of 100 becomes 250, and ceil(250/45) gives 6 hairs per division.
            maxHairCount = (int)Math.Ceiling(maxMultiplier * maxHairCount);
            MaxHairCount = maxHairCount;
            NoOfHairsPerDivision = (int)Math.Ceiling((double)maxHairCount / NoDivisions);

            area = new List<Point>(areaOfStyle.completeArea);
            for (int i = 0; i < area.Count; i++) area[i] = new Point(area[i].X * Width, area[i].Y * height);

            RegenerateContourHairs(areaOfStyle, width, height, MakeHairVisibleFromStart);

        }

        public void RegenerateContourHairs(Area areaOfStyle, double Width, double Height, bool MakeHairVisibleFromStart)
        {
            // Takes the old Paths off the canvas before samples is replaced; otherwise they would
            // stay drawn with no list referring to them.
            if (samples != null)
                RemoveHairsFromView();
            samples = new List<Hair>[NoDivisions];
            List<Hair> hairsArranged = areaOfStyle.getSpreadOutHairs(MaxHairCount, true);
            AllHairsArranged = new List<Hair>();
            int selI = 0;
            for (int j = 0; j < samples.Length; j++) samples[j] = new List<Hair>();
            // Deals the hairs round robin: the outer loop is a round and the inner loop a
            // division, so hair 45 lands in list 0 again. Once the hairs run out, break ends only
            // the current round and later rounds stop at once, so list lengths differ by at most
            // one.
            for (int i = 0; i < NoOfHairsPerDivision; i++)
            {
                for (int j = 0; j < samples.Length; j++)
                    if (selI < hairsArranged.Count)
                    {
                        Hair h = hairsArranged[selI++];
                        // Resize builds each Path synchronously on the UI thread, so pathFigure is
                        // set before the queued canvas block below uses it.
                        h.Resize(new Size(Width, Height), picNo);
                        samples[j].Add(h);

                        AllHairsArranged.Add(h);
                    }
                    else
                    {
                        break;
                    }
            }
            // Shuffles the reveal order by 1001 random swaps, finished before the UI work below
            // and the count changes. The shared Random is locked, as sectors are built in parallel.
            if (AllHairsArranged.Count>0)
                new Task(() => {
                    lock (HairsSector.r)
                        for (int r = 0; r <= 1000; r++)
                        {
                            int ind1 = HairsSector.r.Next(AllHairsArranged.Count);
                            int ind2 = HairsSector.r.Next(AllHairsArranged.Count);
                            Hair h = AllHairsArranged[ind1];
                            AllHairsArranged[ind1] = AllHairsArranged[ind2];
                            AllHairsArranged[ind2] = h;
                        }
                }).RunSynchronously();

            // BeginInvoke queues this block, so the Paths reach the canvas after the method
            // returns. Next(NoDivisions) yields 0 to 44, giving z-indexes from 10 to 54 that mix
            // the divisions' stacking.
            ImageControl.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                for (int i = 0; i < samples.Length; i++)
                {
                    for (int j = 0; j < samples[i].Count; j++)
                    {
                        lock (HairsSector.r)
                            System.Windows.Controls.Panel.SetZIndex(samples[i][j].pathFigure, 10 + HairsSector.r.Next(NoDivisions));
                        // Hairs start hidden unless the caller asks otherwise;
                        // changeTotalHairCountTo then reveals them in shuffled order.
                        if (!MakeHairVisibleFromStart)
                            samples[i][j].pathFigure.Visibility = System.Windows.Visibility.Hidden;
                        lock (HairAreaManager.ctrl[picNo].cbSimulate.Children)
                        {
                            HairAreaManager.ctrl[picNo].cbSimulate.Children.Add(samples[i][j].pathFigure);
                        }
                    }
                }
                HairAreaManager.ctrl[picNo].UpdateLayout();
            }));
        }

        public void RemoveHairsFromView()
        {
            // timer is only assigned in the file-based constructor; sectors built from an Area
            // have none to stop.
            ImageControl.Current.Dispatcher.Invoke((Action)(() =>
            {
                timer?.Stop();
                // The surrounding Invoke runs synchronously, so once RemoveHairsFromView returns,
                // the removal from the picture's canvas has been done.
                for (int i = 0; i < samples.Length; i++)
                {
                    for (int j = 0; j < samples[i].Count; j++)
                    {
                        HairAreaManager.ctrl[picNo].cbSimulate.Children.Remove(samples[i][j].pathFigure);
                    }
                }
                HairAreaManager.ctrl[picNo].UpdateLayout();
            }));
        }

        /// <summary>
        /// Returns the hit on the first edge, in list order, that the ray crosses, or (0,0) if it
        /// crosses none. Every edge is checked here, so a start point lying on an edge returns
        /// itself.
        /// </summary>
        public Point getIntersectionPointWithAreaBoundary(Point Pstart, Vector direction)
        {
            Point P = new Point(0, 0);
            for (int ps = 0; ps < area.Count - 1; ps++)
            {
                double? dist = GetRayToLineSegmentIntersection(Pstart, direction, area[ps], area[ps + 1]);
                if (dist != null)
                {
                    P = Pstart + Vector.Multiply(direction, (double)dist);
                    break;
                }
            }
            return P;
        }

        public Point RandomPoint()
        {
            // The point is uniform over the bounding box, so it can fall outside the polygon.
            Point p1 = new Point(xmin, ymin);
            Point p2 = new Point(xmax, ymax);
            return new Point(r.NextDouble() * (p2.X - p1.X) + p1.X, r.NextDouble() * (p2.Y - p1.Y) + p1.Y);
        }

        public static Point RandomPoint(Point min, Point max)
        {
            return new Point(r.NextDouble() * (max.X - min.X) + min.X, r.NextDouble() * (max.Y - min.Y) + min.Y);
        }

        /// <summary>
        /// Returns the distance along the ray in units of rayDirection's length, or null if the ray
        /// is parallel to the segment or misses it. Example: origin (0,0), direction (1,0), segment
        /// (5,-1) to (5,1): dot is 2, t1 is 10/2 = 5 and t2 is 1/2 = 0.5, so the result is 5.
        /// </summary>
        public double? GetRayToLineSegmentIntersection(Point rayOrigin, Vector rayDirection, Point point1, Point point2)
        {
            var v1 = rayOrigin - point1;
            var v2 = point2 - point1;
            var v3 = new Vector(-rayDirection.Y, rayDirection.X);

            var dot = v2 * v3;
            // A near-zero dot product with the ray's perpendicular means the segment is parallel
            // to the ray.
            if (Math.Abs(dot) < 0.000001)
                return null;

            var t1 = Vector.CrossProduct(v2, v1) / dot;
            // t2 is the hit's position along the segment: 0 at point1 and 1 at point2.
            var t2 = (v1 * v3) / dot;

            if (t1 >= 0.0 && (t2 >= 0.0 && t2 <= 1.0))
                return t1;

            return null;
        }
        private int isHairRootOnCluster(Point p)
        {
            return -1;
        }

        /// <summary>
        /// Changes the Paths directly rather than through a dispatcher, so the caller must be on
        /// the UI thread that owns them.
        /// </summary>
        public void HideAllElements()
        {
            hasBeenUpdated = true;
            for(int i = 0; i < samples.Length; i++)
            {
                for (int j = 0; j < samples[i].Count; j++)
                {
                    samples[i][j].pathFigure.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            HairAreaManager.ctrl[picNo].UpdateLayout();
        }

        /// <summary>
        /// This is shared by all sectors and is set afresh at the start of every CreateBrush call.
        /// </summary>
        static double colorGradientVariation = 0.5;

        public static System.Windows.Media.LinearGradientBrush CreateBrush(int picNo, System.Windows.Media.Color color)
        {
            try
            {
                colorGradientVariation = 0.5;
                // For near-black colors, with every channel below 20, the darker end barely
                // differs, so the gradient is almost flat.
                if (color.R < 20 && color.B < 20 && color.G < 20) colorGradientVariation = 0.005;
                double angle = 0;
                if (picNo == 0)
                {
                    angle = 45;
                }
                if (picNo == 1)
                {
                    angle = 8;
                }
                if (picNo == 2)
                {
                    angle = 90;
                }
                // The second stop darkens each channel by the variation; for example, (200,100,50)
                // becomes (100,50,25) at 0.5.
                System.Windows.Media.Color color1 =
                   System.Windows.Media.Color.FromArgb(
                  255,
                                      (byte)Math.Max(0, (1 - colorGradientVariation) * color.R),
                                      (byte)Math.Max(0, (1 - colorGradientVariation) * color.G),
                                      (byte)Math.Max(0, (1 - colorGradientVariation) * color.B));

                System.Windows.Media.LinearGradientBrush brush = new System.Windows.Media.LinearGradientBrush
                 (color, color1, angle);
                return brush;
            }
            catch (Exception e)
            {
                // On any exception a flat brush of the plain color is returned instead.
                return new System.Windows.Media.LinearGradientBrush(color, color,  0);
            }
        }

        public void ChangeHairColor(System.Windows.Media.Color baseColor)
        {
            System.Windows.Media.Color col = System.Windows.Media.Color.FromRgb(baseColor.R, baseColor.G, baseColor.B);
            for (int i = 0; i < samples.Length; i++)
            {
                // Each division raises every channel by 2 and wraps back to the base once a value
                // passes 30 above it or 244 in all. For base R = 100, the divisions get 102, 104,
                // up to 132, then 100, then 102 again.
                if (col.R + 2 > 244 || col.R > baseColor.R + 30) col.R = baseColor.R;
                else col.R += 2;
                if (col.G + 2 > 244 || col.G > baseColor.G + 30) col.G = baseColor.G;
                else col.G += 2;
                if (col.B + 2 > 244 || col.B > baseColor.B + 30) col.B = baseColor.B;
                else col.B += 2;
                System.Windows.Media.LinearGradientBrush brush
                        = CreateBrush(picNo,col);
                for (int j = 0; j < samples[i].Count; j++)
                {
                    // One brush is shared by all hairs of a division.
                    samples[i][j].pathFigure.Stroke = brush;
                }

            }
            HairAreaManager.ctrl[picNo].UpdateLayout();
        }

        public void ChangeHairThickness(double hairThickness)
        {
            // The requested thickness is scaled by the main control's multiplier before use.
            hairThickness = HairTransplantMainControl.hairThicknessMultiplier*hairThickness;
            for (int i = 0; i < samples.Length; i++)
            {

                for (int j = 0; j < samples[i].Count; j++)
                {
                    samples[i][j].pathFigure.StrokeThickness = hairThickness;
                }
                
            }
            HairAreaManager.ctrl[picNo].UpdateLayout();
        }
        public void ChangeHairThickness(double hairThickness, int contourNo)
        {
            // This overload works on the hairs of one contour in the current style's profile
            // rather than on samples. A contour number past the end is ignored, and hairs whose
            // Path is not yet built are skipped.
            if (contourNo >= HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][picNo][areaNo].Count)
                return;
            hairThickness = HairTransplantMainControl.hairThicknessMultiplier * hairThickness;
            List<Hair> hs = HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][picNo][areaNo][contourNo].hairs;
            for (int j = 0; j < hs.Count; j++)
            {
                if (hs[j].pathFigure!=null)
                    hs[j].pathFigure.StrokeThickness = hairThickness;
            }
            HairAreaManager.ctrl[picNo].UpdateLayout();
        }


        /// <summary>
        /// The same fractional point goes to every hair; because Hair scales it by its own length
        /// and size, longer hairs bend by proportionally more pixels.
        /// </summary>
        public void ChangeHairCurvatureP1(Point p1)
        {
            for (int i = 0; i < samples.Length; i++)
            {
                
                for (int j = 0; j < samples[i].Count; j++)
                {
                    samples[i][j].SetPositionP1(p1);
                }
            }
            HairAreaManager.ctrl[picNo].UpdateLayout();
        }

        public void ChangeHairCurvatureP2(Point p2)
        {
            for (int i = 0; i < samples.Length; i++)
            {

                for (int j = 0; j < samples[i].Count; j++)
                {
                    samples[i][j].SetPositionP2(p2);
                }
            }
            HairAreaManager.ctrl[picNo].UpdateLayout();
        }

        public void ChangeHairCurvatureP3(Point p3)
        {
            for (int i = 0; i < samples.Length; i++)
            {

                for (int j = 0; j < samples[i].Count; j++)
                {
                    samples[i][j].SetPositionP3(p3);
                }
            }
            HairAreaManager.ctrl[picNo].UpdateLayout();
        }

        public void ChangeHairLengthBy(double distance)
        {
            for (int i = 0; i < samples.Length; i++)
            {

                for (int j = 0; j < samples[i].Count; j++)
                {
                    // Shifts each tip by distance pixels; unlike the other style methods, no
                    // layout refresh follows.
                    samples[i][j].SetPositionP3By(distance);
                }
            }
        }

        public void Reset()
        {
            // The restore of each hair's curve from its last Resize is queued on the canvas's
            // dispatcher, so it runs after Reset returns.
            HairAreaManager.ctrl[picNo].Dispatcher.BeginInvoke((Action)(() =>
            {
                for (int i = 0; i < samples.Length; i++)
                {

                    for (int j = 0; j < samples[i].Count; j++)
                    {
                        samples[i][j].Reset();
                    }
                }
                HairAreaManager.ctrl[picNo].UpdateLayout();
            }));
        }


        /// <summary>
        /// Does its work once: on the first tick with hasBeenUpdated set, it stops the timer, hides
        /// every Path, stacks them at 8 + j and adds them to the canvas. The non-null
        /// SamplesVisible keeps this block from running again.
        /// </summary>
        private void DisplayThread(object o,EventArgs e)
        {
            if (!hasBeenUpdated) return;
            if (SamplesVisible == null)
            {
                timer.Stop();
                SamplesVisible = new bool[samples.Length];

                for (int i = 0; i < samples.Length; i++)
                {
                    for (int j = 0; j < samples[i].Count; j++)
                    {
                        System.Windows.Controls.Panel.SetZIndex(samples[i][j].pathFigure, 8 + j);
                        
                        samples[i][j].pathFigure.Visibility = System.Windows.Visibility.Hidden;
                        HairAreaManager.ctrl[picNo].cbSimulate.Children.Add(samples[i][j].pathFigure);
                    }
                }
                HairAreaManager.ctrl[picNo].UpdateLayout();
            }
            hasBeenUpdated = false;
        }

        public void changeTotalHairCountTo(int hairCount)
        {
            // Returns at once for sectors with no arranged hairs, such as those built from a file.
            if (AllHairsArranged.Count == 0) return;

            try
            {
                // Example: with HairsPerFU at 1.5, a request for 7 becomes ceil(10.5) = 11.
                hairCount = (int)Math.Ceiling(HairsPerFU * hairCount);
                if (prevHairCount < hairCount)
                {
                    // Shows indices from prevHairCount up to hairCount - 1. An index past the
                    // list's end throws inside the try and is passed over, while prevHairCount
                    // still records the requested count.
                    for (int i = prevHairCount;  i<hairCount; i++)
                    {
                        try
                        {
                            AllHairsArranged[i].pathFigure.Visibility = System.Windows.Visibility.Visible;
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }
                if (prevHairCount > hairCount)
                {
                    // Hides indices from prevHairCount down to hairCount inclusive. Example: going
                    // from 10 to 4 hides 10 through 4, which leaves entries 0 to 3, four hairs,
                    // visible.
                    for (int i = prevHairCount; ;i--)
                    {
                        if (i < hairCount)
                            break;

                        try
                        {
                            AllHairsArranged[i].pathFigure.Visibility = System.Windows.Visibility.Hidden;
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }
                prevHairCount = hairCount;
            }
            catch(Exception e)
            {

            }
        }

        public void Dispose()
        {
            // Takes the Paths off the canvas synchronously before stopping the timer.
            RemoveHairsFromView();
            timer?.Stop();
        }
    }
}
