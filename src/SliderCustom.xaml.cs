/*
 * Shows one hair area as a labelled slider. Its value can be read against one of four ranges, FD,
 * SD, OD or CD, which come from a HairAreaManager.FUInput. setParameter has to run first, because
 * it stores that input and the range handlers do nothing without it. Slider moves are turned into
 * a label value on the FD scale and passed to the callback with the slider's index. Unticking the
 * select box freezes the slider at zero and draws this area's region outlines and direction
 * markers onto the top, side or back view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WpfHairStudio
{
    /// <summary>
    /// Interaction logic for SliderCustom.xaml
    /// </summary>
    public partial class SliderCustom : UserControl
    {
        /// <summary>
        /// The slider value saved when the select box is unticked, so ticking it again restores
        /// that value; it starts at 0.
        /// </summary>
        private double lastStoredValue = 0;
        /// <summary>
        /// One shared generator for outline colours across all slider instances.
        /// </summary>
        private static Random rnd = new Random();
        /// <summary>
        /// One list of drawn outlines per view, indexed by picture number and created lazily in the
        /// drawing methods; the array length follows HairAreaManager.ImagesName.
        /// </summary>
        private List<Polygon>[] polygons = new List<Polygon>[HairAreaManager.ImagesName.Length];
        private List<Ellipse>[] directionsMarker= new List<Ellipse>[HairAreaManager.ImagesName.Length];
        /// <summary>
        /// Used both as the index into the region tables and as the first callback argument, so it
        /// must match the area's position there.
        /// </summary>
        public int sliderIndex;
        /// <summary>
        /// Receives the slider index, the label text and the raw event on every slider move.
        /// </summary>
        private Action<int, string, RoutedPropertyChangedEventArgs<double>> onSliderValueChanged;
        
        public SliderCustom()
        {
            InitializeComponent();
        }

        HairAreaManager.FUInput fu = null;
        /// <summary>
        /// The callback is stored before the slider is reset to 0, so a reset that changes the
        /// value already reports through it; the range starts as FD.
        /// </summary>
        public void setParameter(int sliderIndex, string Name, HairAreaManager.FUInput fu,
            Action<int, string, RoutedPropertyChangedEventArgs<double>> onSliderValueChanged)
        {
            this.fu = fu;
            this.sliderIndex = sliderIndex;
            this.tbLabel.Text = "Area " + Name;
            this.sSlider.Minimum = 0;
            this.sSlider.Maximum = fu.FD;
            // Spreads about 45 ticks over the current range; every range handler below keeps the
            // same ratio.
            sSlider.TickFrequency = fu.FD / 45;
            this.FD.IsChecked = true;
            this.onSliderValueChanged = onSliderValueChanged;
            this.sSlider.Value = 0;
        }

        /// <summary>
        /// Turns the slider position into FD units by scaling with FD over the active range's
        /// maximum. Example: with FD 90 and SD 45 active, a position of 30 shows (int)(30*90/45) =
        /// 60. When none of FD, SD or OD is ticked, the CD range is used.
        /// </summary>
        private void sSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.FD.IsChecked.Value)
            {
                tbValue.Text = ((int)(sSlider.Value * fu.FD / fu.FD)).ToString();
            }
            else if (this.SD.IsChecked.Value)
            {
                tbValue.Text = ((int)(sSlider.Value * fu.FD / fu.SD)).ToString();
            }
            else if (this.OD.IsChecked.Value)
            {
                tbValue.Text = ((int)(sSlider.Value * fu.FD / fu.OD)).ToString();
            }
            else
            {
                tbValue.Text = ((int)(sSlider.Value * fu.FD / fu.CD)).ToString();
            }
            // The label text is passed on rather than the slider value, so listeners get the
            // FD-scaled, truncated number.
            onSliderValueChanged?.Invoke(this.sliderIndex, this.tbValue.Text, e);
        }
        /// <summary>
        /// Puts the thumb at a fraction of the active range, e.g. ratio 0.5 with OD 40 gives
        /// position 20, while the label shows the same fraction of FD.
        /// </summary>
        public void setBarAt(double ratio)
        {
            if (this.FD.IsChecked.Value)
            {
                this.sSlider.Value = (int)(ratio * fu.FD);
                tbValue.Text = ((int)(ratio * fu.FD)).ToString();
            }
            else if (this.SD.IsChecked.Value)
            {
                this.sSlider.Value = (int)(ratio * fu.SD);
                tbValue.Text = ((int)(ratio * fu.FD)).ToString();
            }
            else if (this.OD.IsChecked.Value)
            {
                this.sSlider.Value = (int)(ratio * fu.OD);
                tbValue.Text = ((int)(ratio * fu.FD)).ToString();
            }else
            {
                this.sSlider.Value = (int)(ratio * fu.CD);
                tbValue.Text = ((int)(ratio * fu.FD)).ToString();
            }
        }

        //Different areas 
        private void FD_Checked(object sender, RoutedEventArgs e)
        {
            // Does nothing until setParameter has stored fu, so ticks set up by the markup before
            // then leave the slider alone.
            if(fu == null) return;

            sSlider.Maximum = fu.FD;
            sSlider.TickFrequency = fu.FD / 45;
            if(cSelect.IsChecked.Value)
            tbValue.Text = ((int) sSlider.Value).ToString();
            // Each range handler unticks the other three, so FD, SD, OD and CD act as one
            // exclusive choice.
            SD.IsChecked = false; CD.IsChecked = false;
            OD.IsChecked = false;
        }
        private void SD_Checked(object sender, RoutedEventArgs e)
        {
            if (fu == null) return;
            sSlider.Maximum = fu.SD;
            sSlider.TickFrequency = fu.SD / 45;
            // SD stays 0 until setSD supplies it; the label then shows 0.
            if (cSelect.IsChecked.Value)
                tbValue.Text = ((int)(this.sSlider.Value * fu.FD / Math.Max(fu.SD, 1))).ToString();
            OD.IsChecked = false; CD.IsChecked = false;
            FD.IsChecked = false;
        }
        private void OD_Checked(object sender, RoutedEventArgs e)
        {
            if (fu == null) return;
            sSlider.Maximum = fu.OD;
            sSlider.TickFrequency = fu.OD / 45;
            if (cSelect.IsChecked.Value)
                tbValue.Text = ((int)(this.sSlider.Value * fu.FD / fu.OD)).ToString();
            SD.IsChecked = false; CD.IsChecked = false;
            FD.IsChecked = false;
        }
        private void CD_Checked(object sender, RoutedEventArgs e)
        {
            if (fu == null) return;
            sSlider.Maximum = fu.CD;
            sSlider.TickFrequency = fu.CD / 45;
            if (cSelect.IsChecked.Value)
                tbValue.Text = ((int)(this.sSlider.Value * fu.FD / fu.CD)).ToString();
            OD.IsChecked = false; SD.IsChecked = false;
            FD.IsChecked = false;
        }

        /// <summary>
        /// Select checkbox operations
        /// </summary>
        private void cSelect_Checked(object sender, RoutedEventArgs e)
        {
            // Re-enables the slider and restores the value saved by cSelect_Unchecked.
            this.sSlider.IsEnabled = true;
            this.sSlider.Value = this.lastStoredValue;
        }
        private void cSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            // Saves before zeroing, because zeroing overwrites the value that would be restored
            // later.
            this.lastStoredValue = this.sSlider.Value;
            this.sSlider.IsEnabled = false;
            this.sSlider.Value = 0;
            DrawContours();
        }
        /// <summary>
        /// Drawing contours, Direction markers for the selected slider item.
        /// </summary>
        private void DrawContours(int picNo = 1)
        {
            // picNo 1 is the top view, 0 the side view, and any other value the back view.
            if (HairAreaManager.regions == null) return;
            // Creates the per-view lists the first time this view is drawn.
            if (polygons[picNo] == null) polygons[picNo] = new List<Polygon>();
            if (directionsMarker[picNo] == null) directionsMarker[picNo] = new List<Ellipse>();
            try
            {
                int i = this.sliderIndex;
                // A view or area with no region table is skipped without drawing anything.
                if (HairAreaManager.regions[picNo] != null && HairAreaManager.regions[picNo][i] != null)
                {
                    for (int j = 0; j < HairAreaManager.regions[picNo][i].Count; j++)
                    {
                        // Each region supplies its contour scaled to the view's current rendered
                        // size.
                        Polygon outline = DrawContour(HairAreaManager.regions[picNo][i][j].getContourGeometryForImage(HairAreaManager.ctrl[picNo].RenderSize));


                        Ellipse marker = new Ellipse();
                        // Direction is multiplied by the view size, so it is a fraction of the
                        // image. With X 0.5 on a 400-wide view, the marker's left edge sits at
                        // 200; the 5×5 dot is placed by its corner, not its centre.
                        Canvas.SetLeft(marker, HairAreaManager.regions[picNo][i][j].Direction.X * HairAreaManager.ctrl[picNo].RenderSize.Width);
                        Canvas.SetTop(marker, HairAreaManager.regions[picNo][i][j].Direction.Y * HairAreaManager.ctrl[picNo].RenderSize.Height);
                        marker.Width = 5;
                        marker.Height = 5;
                        marker.Fill = Brushes.Red;
                        directionsMarker[picNo].Add(marker);
                        // Picture number 1 draws into the top view, 0 into the side view, and any
                        // other number into the back view, matching the view used for RenderSize
                        // above.
                        if (picNo == 1)
                        {
                            HairTransplantMainControl.Current.Top.HairDrawings.Children.Add(outline);
                            HairTransplantMainControl.Current.Top.HairDrawings.Children.Add(marker);
                        }
                        else if (picNo == 0 )
                        {
                            HairTransplantMainControl.Current.Side.HairDrawings.Children.Add(outline);
                            HairTransplantMainControl.Current.Side.HairDrawings.Children.Add(marker);
                        }
                        else
                        {
                            HairTransplantMainControl.Current.Back.HairDrawings.Children.Add(outline);
                            HairTransplantMainControl.Current.Back.HairDrawings.Children.Add(marker);
                        }

                        // Keeps a reference to each drawn outline per view; its marker is kept in
                        // directionsMarker.
                        polygons[picNo].Add(outline);
                    }
                }
            }catch(Exception)
            {

            }
            HairTransplantMainControl.Current.Top.HairDrawings.UpdateLayout();
        }

        /// <summary>
        /// Drawing contours of a given area
        /// </summary>
        /// <param name="picNo"></param>
        private void DrawContoursOfArea(int picNo = 1)
        {
            if (HairAreaManager.regions == null) return;
            if (polygons[picNo] == null) polygons[picNo] = new List<Polygon>();
            int i = this.sliderIndex;

            // Uses only the first entry of hairsSectors. It draws the sector's area as one
            // outline, with no direction markers, and refreshes the layout of all three views.
            if (HairTransplantMainControl.Current.hmgr.hairsSectors[0][picNo][i] != null)
            {
                Polygon outline = DrawContour(HairTransplantMainControl.Current.hmgr.hairsSectors[0][picNo][i].area);

                if (picNo == 1)
                    HairTransplantMainControl.Current.Top.HairDrawings.Children.Add(outline);
                else if (picNo == 0)
                    HairTransplantMainControl.Current.Side.HairDrawings.Children.Add(outline);
                else
                    HairTransplantMainControl.Current.Back.HairDrawings.Children.Add(outline);
                polygons[picNo].Add(outline);
            }
            HairTransplantMainControl.Current.Top.HairDrawings.UpdateLayout();
            HairTransplantMainControl.Current.Side.HairDrawings.UpdateLayout();
            HairTransplantMainControl.Current.Back.HairDrawings.UpdateLayout();
        }

        /// <summary>
        /// Draws a given shape region on canvas
        /// </summary>
        /// <param name="polygon"></param>
        /// <returns></returns>
        private Polygon DrawContour(List<Point> polygon)
        {
            Polygon outline = new Polygon();
            outline.Points = new PointCollection(polygon);
            // Each outline gets its own random colour; Next(255) gives channel values 0 to 254.
            outline.Stroke = new SolidColorBrush(Color.FromRgb((byte)rnd.Next(255), (byte)rnd.Next(255), (byte)rnd.Next(255)));
            outline.StrokeThickness = 2;
            return outline;
        }
        
        
    }
}
