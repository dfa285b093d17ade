using ColorPickerWPF.Code;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Xml.Serialization;

namespace WpfHairStudio
{
    /// <summary>
    /// Image Control to  pick the colors, mark the area, and know the direction of hair flow etc...
    /// </summary>
    public partial class ImageControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds current instance of the control. useful if one control wants to call other control.
        /// </summary>
        public static ImageControl Current;

        /// <summary>
        /// Holds 2D points which is being picked while making a manual hair area contour.
        /// </summary>
        private List<System.Windows.Point> selectedPoints;

        /// <summary>
        /// Holds mouse picked area 2D points.
        /// </summary>
        private List<System.Windows.Point> normalisedPoints;

        /// <summary>
        /// Holds lines to display while creating manually contour.
        /// </summary>
        private List<System.Windows.Shapes.Line> lines = new List<System.Windows.Shapes.Line>();
        
        /// <summary>
        /// Holds the view's name: Side, Top or Back.
        /// </summary>
        public string ViewName;

        /// <summary>
        /// Current Image index. 0=Side View, 1=Top View, and 2=Back View.
        /// </summary>
        public int ImageIndex;

        /// <summary>
        /// Holds current image byte data for color picking.
        /// </summary>
        private byte[] data;

        /// <summary>
        /// Holds current image width.
        /// </summary>
        private int bmpWidth;

        /// <summary>
        /// Holds current image height.
        /// </summary>
        private int bmpHeight;

        /// <summary>
        /// Holds current original file name. For auto selecting.
        /// </summary>
        public string originalFilename;

        /// <summary>
        /// Holds current area selected. -1 = none.
        /// </summary>
        public int currentAreaSelected = -1;

        /// <summary>
        /// holds current contour selected. -1 = none.
        /// </summary>
        public int contourSelected = -1;

        /// <summary>
        /// Holds color which is used to mimic the color from the image on the hair sector rendering.
        /// </summary>
        private System.Windows.Media.Color selectedColor;

        /// <summary>
        /// Holds contour direction.
        /// </summary>
        private System.Windows.Point directionOfContour;

        /// <summary>
        /// Holds current Image Source.
        /// </summary>
        private WriteableBitmap imgLoaded;

        /// <summary>
        /// Lock variable for multithreading to get current area contour.
        /// </summary>
        private bool isTaskRunningAreaDetection = false;

        /// <summary>
        /// This is set by the hover scan, the manual combos or addContour, and null means no
        /// contour is marked.
        /// </summary>
        private Contour currentMarkedContour;

        /// <summary>
        /// Flag which indicates the contour selected.
        /// </summary>
        private bool markedDirectionIsOn = false;

        /// <summary>
        /// The currently showing up area contours.
        /// </summary>
        public List<Contour> areaContours = new List<Contour>();

        /// <summary>
        /// The contours added with no area selected; areaContours points back at it when the mouse
        /// is over no area.
        /// </summary>
        private List<Contour> newAreaContours;

        /// <summary>
        /// Holds all the current shown up contour as the region.
        /// </summary>
        public List<Area> regions = new List<Area>();

        /// <summary>
        /// Constructor
        /// </summary>
        public ImageControl()
        {
            InitializeComponent();
            selectedPoints = new List<System.Windows.Point>();
            normalisedPoints = new List<System.Windows.Point>();
            Current = this;
            // Both fields refer to the same list from here on. Contours added while no area is
            // selected go into it, and the hover scan points areaContours back at it whenever the
            // mouse is over no area.
            newAreaContours = areaContours;
            // With null arguments the handler returns at its first check, so nothing is sized
            // here. Explicit sizes arrive with the first real SizeChanged.
            UserControl_SizeChanged(null, null);
            populateScaling();
        }


        /// <summary>
        /// Loads an image from the file chosen by the user.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static BitmapImage LoadFromFile(object sender, RoutedEventArgs e, out string filename)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Image files (*.png;*.jpeg;*.jpg;*.bmp)|*.png;*.jpeg;*.jpg;*.bmp|All files (*.*)|*.*";

            if (dlg.ShowDialog() == true)
            {
                filename = dlg.FileName;
                return new BitmapImage(new Uri(dlg.FileName));
            }
            // On cancel both the result and filename are null, and callers return on a null
            // bitmap.
            filename = null;
            return null;

        }

        /// <summary>
        /// THe main function to load the template image
        /// </summary>
        /// <param name="Imageindex"></param>
        /// <param name="viewName"></param>
        /// <param name="Template"></param>
        public void loadTemplateImage(int Imageindex, string viewName, string Template)
        {
            ImageIndex = Imageindex;
            this.ViewName = viewName;
          
             // new Uri(string) accepts only an absolute path or URI here and throws
             // UriFormatException on a relative one.
             imgTemplate.Source = new BitmapImage(new Uri(Template));
            // Combo positions equal area indexes, which cbAreaNoManual_SelectionChanged uses
            // directly.
            cbAreaNoManual.ItemsSource = HairAreaManager.Areanames;
            cbAreaNoManual.Items.Refresh();
          
        }


        /// <summary>
        /// Get the output size of the control.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void GetSize(out double width, out double height)
        {
            // These are the explicit sizes, which stay NaN until the first size change sets them.
            width = this.imgTemplate.Width;
            height = imgTemplate.Height;
        }

      
        /// <summary>
        /// THe mouse event to map the point to the normalised point for creating the area/contour.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgTemplate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (!cbMarkPolygon.IsChecked) return;
            //Get the point coordinates from the canvas.
            System.Windows.Point p = e.GetPosition(cbSimulate);
            selectedPoints.Add(p);
            // The first click only records a point. Each later click adds a segment from the
            // previous point, so lines always holds one entry fewer than points.
            if (selectedPoints.Count > 1)
            {
                System.Windows.Shapes.Line l = new System.Windows.Shapes.Line();
                l.X1 = selectedPoints[(selectedPoints.Count - 1) - 1].X;
                l.Y1 = selectedPoints[(selectedPoints.Count - 1) - 1].Y;
                l.X2 = selectedPoints[selectedPoints.Count - 1].X;
                l.Y2 = selectedPoints[selectedPoints.Count - 1].Y;
                lines.Add(l);
                l.Stroke = System.Windows.Media.Brushes.DarkRed;
                l.StrokeThickness = 3;
                System.Windows.Controls.Panel.SetZIndex(l, 4);
                cbSimulate.Children.Add(l);
                cbSimulate.UpdateLayout();
            }
            // selectedPoints, normalisedPoints and lines stay index-aligned, and undo removes the
            // last entry of each. Example: (300, 150) on a 600x300 canvas becomes (0.5, 0.5).
            normalisedPoints.Add(new System.Windows.Point((p.X / cbSimulate.Width), (p.Y / cbSimulate.Height)));
        }

        /// <summary>
        /// Removes the last marked point on a middle click.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgTemplate_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only on a pressed middle button, whatever other button events reach this
            // handler.
            if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Pressed)
            {
                if (!cbMarkPolygon.IsChecked && !cbMarkPolygonStyle.IsChecked) return;
                if (selectedPoints.Count > 0)
                {
                    selectedPoints.RemoveAt(selectedPoints.Count - 1);
                    normalisedPoints.RemoveAt(normalisedPoints.Count - 1);
                }
                if (lines.Count > 0)
                {
                    cbSimulate.Children.Remove(lines[lines.Count - 1]);
                    lines.RemoveAt(lines.Count - 1);
                }
                cbSimulate.UpdateLayout();
            }
        }

        /// <summary>
        /// Mapping function.
        /// </summary>
        public double Map(double value, double value_min, double value_max, double other_min, double other_max)
        {
            // Linear interpolation: Map(150, 0, 600, 0, 1) = 0.25. Equal bounds give NaN or
            // Infinity rather than an exception, since these are doubles.
            double percentage = (value - value_min) / (value_max - value_min);
            return other_min + percentage * (other_max - other_min);
        }

        /// <summary>
        /// Call the create area function.
        /// </summary>
        private void createArea_Click(object sender, RoutedEventArgs e)
        {
            bcreateArea_Click( sender,  e);
        }

        /// <summary>
        /// Dumps the current unsaved area contour to the binary format.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bcreateArea_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Marked Hair Area List|*.*";
            dlg.InitialDirectory = HairAreaManager.AreaData + "\\AreaData";
            if (dlg.ShowDialog() == true)
            {
                ImageControl.WriteToBinaryFile(dlg.FileName + "." + ViewName, normalisedPoints);
                this.selectedPoints.Clear();
                this.normalisedPoints.Clear();
                MessageBox.Show("Successfully save the file at " + dlg.FileName);

                for (int i = 0; i < lines.Count; i++)
                    cbSimulate.Children.Remove(lines[i]);
                lines.Clear();
                cbSimulate.UpdateLayout();
            }
        }

        /// <summary>
        /// Writes the binary file.
        /// </summary>
        public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false)
        {
            // With append, each call adds another serialized object after the previous one.
            // ReadFromBinaryFile deserializes only the first.
            using (Stream stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(stream, objectToWrite);
            }
        }

        /// <summary>
        /// Reads from the binary file.
        /// </summary>
        public static T ReadFromBinaryFile<T>(string filePath)
        {
            using (Stream stream = File.Open(filePath, FileMode.Open))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                // Throws InvalidCastException when the stored object is not a T.
                return (T)binaryFormatter.Deserialize(stream);
            }
        }


        /// <summary>
        /// Loads the image into this control, hides the template and disables the zoom of the matching view in the main control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void loadImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BitmapImage bitmap = LoadFromFile(null, null, out originalFilename);
                if (bitmap == null)
                    return;
                imgInput.Source = bitmap;
                System.Windows.Controls.Panel.SetZIndex(zoomBorder, 3);
                imgLoaded = new WriteableBitmap(bitmap);
                HairDrawings.UpdateLayout();
                cbSimulate.UpdateLayout();
                // data is null when copying fails. Width and Height are device-independent units,
                // equal to the pixel size only at 96 DPI, so the colour sampler uses imgLoaded's
                // pixel size instead.
                data = getPixelDataARGB(bitmap);
                bmpWidth = (int)bitmap.Width;
                bmpHeight = (int)bitmap.Height;
                imgTemplate.Visibility = Visibility.Hidden;
                // Index 0, 1 and 2 map to the side, top and back zoom borders, the same mapping
                // used in MenuItem_Checked.
                if (ImageIndex == 0)
                    HairTransplantMainControl.Current.zoomBorderSide.disableTemporarily = true;
                if (ImageIndex == 1)
                    HairTransplantMainControl.Current.zoomBorderTop.disableTemporarily = true;
                if (ImageIndex == 2)
                    HairTransplantMainControl.Current.zoomBorderBack.disableTemporarily = true;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Returns pixel data of the loaded image.
        /// </summary>
        /// <param name="currentImage"></param>
        /// <returns></returns>
        public static byte[] getPixelDataARGB(BitmapSource currentImage)
        {
            try
            {
                var image = currentImage;
                var height = image.PixelHeight;
                var width = image.PixelWidth;
                var format = image.Format;
                // Example: 32 bits per pixel on a 640-wide image gives 640 * 4 = 2560 bytes per
                // row, and a buffer of height * 2560 bytes.
                var stride = image.PixelWidth * ((format.BitsPerPixel + 7) / 8);
                var pixelBuffer = new Byte[image.PixelHeight * stride];
                image.CopyPixels(pixelBuffer, stride, 0);
                return pixelBuffer;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// A function call which responds to the size changed. It set all the images to the same size.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e == null) return;
            imgInput.Width = e.NewSize.Width;
            imgInput.Height = e.NewSize.Height;
            imgInput.UpdateLayout();
            
            imgTemplate.Width = e.NewSize.Width;
            imgTemplate.Height = e.NewSize.Height;
            imgTemplate.UpdateLayout();

            cbSimulate.Width = e.NewSize.Width;
            cbSimulate.Height = e.NewSize.Height;
            cbSimulate.UpdateLayout();

            HairDrawings.Width = e.NewSize.Width;
            HairDrawings.Height = e.NewSize.Height;
            HairDrawings.UpdateLayout();
            // This also resizes controls on the main control, so HairTransplantMainControl.Current
            // must exist before the first real size change.
            HairTransplantMainControl.Current.HairMap.Width = e.NewSize.Width;
            HairTransplantMainControl.Current.HairMap.Height = e.NewSize.Height;
            HairTransplantMainControl.Current.TopTemplated.Width = e.NewSize.Width;
            HairTransplantMainControl.Current.TopTemplated.Height = e.NewSize.Height;
           
        }

        /// <summary>
        /// The picker event for picking the color from the image. Not used as default conversion of rgb (8,8,8) was always giving a lot of white patches on the image.
        /// Now, the approach is to change the rgb color code using string in the HairSector.cs to print the image exactly how it should be.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hairColor_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// A manual color picker to edit the color.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void cpicker_Click(object sender, RoutedEventArgs e)
        { 
            try
            {
                // selectedColor is passed by ref so the dialog can replace it. The brushes below
                // are then rebuilt from whatever value it holds.
                ColorPickerWPF.ColorPickerWindow.ShowDialog(ref selectedColor,
                                                       ColorPickerDialogOptions.None, null); 
                HairTransplantMainControl.Current.PickerPanel.Background = HairsSector.CreateBrush(ImageIndex,selectedColor);
                HairTransplantMainControl.Current.PickerPanel.UpdateLayout();
                if ( HairAreaManager.hmanager != null)
                    HairAreaManager.hmanager.ChangeHairColor(selectedColor);
                HairTransplantMainControl.Current.hairPath.Stroke = HairsSector.CreateBrush(ImageIndex, selectedColor);
            }
            catch(Exception ex) { }
        }

        /// <summary>
        /// Save the current view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void simage_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "Image files (*.png)|*.png";
            dlg.Title = "Save " + ViewName + " View";
            // Show save file dialog box
            if (dlg.ShowDialog() == true)
            {
                HairTransplantMainControl.SaveControlAsPng(cbSimulate, dlg.FileName);
                MessageBox.Show("Successfully saved image at " + dlg.FileName, "Image Saved",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// important function which update the current area,  highlight the contour when selected, and update the color picking if needed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgInput_MouseMove(object sender, MouseEventArgs e)
        {
            if (selectContour.IsChecked)
            {
                // Get Mouse Position
                System.Windows.Point pt = Mouse.GetPosition(cbSimulate);

                //Get Real Coordinate
                pt.X = Map(pt.X, 0.0, cbSimulate.Width, 0.0, 1);
                pt.Y = Map(pt.Y, 0.0, cbSimulate.Height, 0.0, 1);

                // The scan runs only when no scan is already in flight and no polygon is being
                // marked. Mouse moves during a running scan are dropped, not queued, and the
                // selection stays fixed while a polygon is edited.
                if (!isTaskRunningAreaDetection && !cbMarkPolygon.IsChecked && !cbMarkPolygonStyle.IsChecked)
                {
                    isTaskRunningAreaDetection = true;
                    // Task Create HairArea Row
                    Task.Factory.StartNew(() =>
                    {
                        // The selection is reset before the scan, so if no area contains the point
                        // everything reads as none. Until the scan ends, other handlers also see
                        // -1 and null here.
                        currentAreaSelected = -1;
                        areaContours = newAreaContours;
                        contourSelected = -1;
                        currentMarkedContour = null;
                        try
                        {
                            for (int k = 0; k < HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex].Count; k++)
                            {
                                try
                                {
                                    // The first area whose completeArea contains the point wins.
                                    // The break further down ends the area loop after that match,
                                    // whether or not a contour inside it was hit.
                                    if (HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex][k].completeArea.isPointInsideContour(pt))
                                    {
                                        currentAreaSelected = k;
                                        // tbStatus is a UI element and this code runs on a pool
                                        // thread, so the update goes through the Dispatcher.
                                        // Invoke waits for the UI thread, so the captured field
                                        // still holds k when the text is built.
                                        this.Dispatcher.Invoke(() => tbStatus.Text = "Area selected " + HairAreaManager.Areanames[currentAreaSelected]);
                                        areaContours = HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex][k];

                                        try
                                        {

                                            for (int l = 0; l < HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex][k].Count; l++)
                                            {
                                                if (HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex][k][l].isPointInsideContour(pt))
                                                {
                                                    this.Dispatcher.Invoke(() => tbStatus.Text = "Area selected " + HairAreaManager.Areanames[currentAreaSelected] + " Contour = " + l.ToString());
                                                    contourSelected = l;
                                                    currentMarkedContour = HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex][k][l];

                                                    break;
                                                }
                                            }
                                        }
                                        catch (Exception ex) { }
                                        break;


                                    }
                                }
                                catch (Exception ex) { }

                            }
                        }
                        catch (Exception ex) { }
                        if (currentAreaSelected == -1)
                            this.Dispatcher.Invoke(() => tbStatus.Text = "Please select area");
                        // Every exception in the scan is caught above, so this line is reached on
                        // all those paths and the next mouse move can start a new scan.
                        isTaskRunningAreaDetection = false;
                    });
                }
            }

           
            // Picker Related Function
            if ((imgLoaded != null) && (hairColor.IsChecked ||  HairTransplantMainControl.Current.tbColorFromImage.IsChecked.Value == true))
            {
                // Maps the position within imgInput to pixel coordinates. With imgInput 800 wide
                // and an image 1600 pixels wide, x = 200 gives 0.25 * 1600 = 400.
                System.Windows.Point pt = Mouse.GetPosition(imgInput);

                // A simple calculation to convert from point on canvas to point on image
                pt.X = Map(pt.X, 0.0, imgInput.Width, 0.0, 1) * (imgLoaded.PixelWidth);
                pt.Y = Map(pt.Y, 0.0, imgInput.Height, 0.0, 1) * (imgLoaded.PixelHeight);
                Mouse.OverrideCursor = Cursors.Cross;
                try
                {
                    if (  imgLoaded != null)
                    {
                        try
                        {
                            // Only positions below the pixel size are sampled, and the cast
                            // truncates, so 399.7 reads column 399. Otherwise selectedColor keeps
                            // its previous value, and the brushes below are rebuilt from it
                            // anyway.
                            if (pt.X < imgLoaded.PixelWidth && pt.Y < imgLoaded.PixelHeight)
                                selectedColor = imgLoaded.GetPixel((int)pt.X, (int)pt.Y);
                        }
                        catch (Exception ex) { }
                        hairColor.Background = HairsSector.CreateBrush(ImageIndex, selectedColor);
                        HairTransplantMainControl.Current.PickerPanel.Background = HairsSector.CreateBrush(ImageIndex, selectedColor);
                        HairTransplantMainControl.Current.PickerPanel.UpdateLayout();
                        HairTransplantMainControl.Current.hairPath.Stroke = HairsSector.CreateBrush(ImageIndex, selectedColor);
                        HairTransplantMainControl.Current.hairPath.UpdateLayout();

                        
                    }

                }
                catch (Exception ex) { }
            }

        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hairColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        
        /// <summary>
        /// It perform things like try to save the area if asked, try to save the marked contour or select which row in the area.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgInput_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //Get the points, and map it from canvas co-ordinate to point range 0-1.
                System.Windows.Point p = Mouse.GetPosition(cbSimulate);
                // The order of these checks decides what a click means. A direction or colour-pick
                // click ends that mode and returns without adding a polygon point.
                if (changeDirection.IsChecked)
                {
                    // The direction is stored as a normalised position, using the same division as
                    // the polygon points. It is not a delta.
                    directionOfContour = new System.Windows.Point((p.X / cbSimulate.Width), (p.Y / cbSimulate.Height));
                    markedDirectionIsOn = false;
                    Mouse.OverrideCursor = Cursors.Arrow;
                    if (selectContour.IsChecked)
                        Mouse.OverrideCursor = Cursors.Pen;
                    changeDirection.IsChecked = false;
                    // A hovered or selected contour gets the new direction at once. Otherwise it
                    // is only kept for the next addContour.
                    if (currentMarkedContour != null)
                    {
                        currentMarkedContour.ChangeDirection(directionOfContour);

                    }
                    cbMarkPolygon.IsChecked = false;
                    cbMarkPolygonStyle.IsChecked = false;
                    return;
                }
                //User selects the mouse to pick the color from the image.
                if ((hairColor.IsChecked == true) || (HairTransplantMainControl.Current.tbColorFromImage.IsChecked.Value == true))
                {
                    try
                    {
                        hairColor.IsChecked = false;
                        Mouse.OverrideCursor = Cursors.Arrow;
                        if (selectContour.IsChecked)
                            Mouse.OverrideCursor = Cursors.Pen;
                        HairTransplantMainControl.Current.tbColorFromImage.IsChecked = false;
                    }
                    catch (Exception ex) {; }
                    return;
                }

                //User selects direction of the contour.
                if (markedDirectionIsOn)
                {
                    directionOfContour = new System.Windows.Point((p.X / cbSimulate.Width), (p.Y / cbSimulate.Height));
                    markedDirectionIsOn = false;
                    Mouse.OverrideCursor = Cursors.Arrow;
                    if (selectContour.IsChecked)
                        Mouse.OverrideCursor = Cursors.Pen;
                    cbMarkPolygon.IsChecked = false;
                    cbMarkPolygonStyle.IsChecked = false;
                    return;
                }

                //User marks the polynomail and ready to save.
                if (cbMarkPolygonStyle.IsChecked || cbMarkPolygon.IsChecked)
                {
                    selectedPoints.Add(p);
                    if (selectedPoints.Count > 1)
                    {
                        System.Windows.Shapes.Line l = new System.Windows.Shapes.Line();
                        l.X1 = selectedPoints[(selectedPoints.Count - 1) - 1].X;
                        l.Y1 = selectedPoints[(selectedPoints.Count - 1) - 1].Y;
                        l.X2 = selectedPoints[selectedPoints.Count - 1].X;
                        l.Y2 = selectedPoints[selectedPoints.Count - 1].Y;
                        lines.Add(l);
                        l.Stroke = System.Windows.Media.Brushes.Purple;
                        l.StrokeThickness = 3;
                        System.Windows.Controls.Panel.SetZIndex(l, 5);
                        cbSimulate.Children.Add(l);
                        cbSimulate.UpdateLayout();
                    }
                    normalisedPoints.Add(new System.Windows.Point((p.X / cbSimulate.Width), (p.Y / cbSimulate.Height)));
                }

            }
            catch (Exception ex) { MessageBox.Show("Error" + ex.Message); }
        }

        /// <summary>
        ///  A very useful present transparent way of tracing the hair area. It make sure the image does not get mixed  with the hair sector. The original image perform as a trace paper.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void semiTran_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BitmapImage bitmap = LoadFromFile(null, null, out this.originalFilename);
                if (bitmap == null)
                    return;
                imgInput.Source = bitmap;
                System.Windows.Controls.Panel.SetZIndex(zoomBorder, 3);
                imgLoaded = new WriteableBitmap(bitmap);
                HairDrawings.UpdateLayout();
                cbSimulate.UpdateLayout();
                data = getPixelDataARGB(bitmap);
                bmpWidth = (int)bitmap.Width;
                bmpHeight = (int)bitmap.Height;
                // The template stays fully visible over a 25% opaque photo, so the photo acts as
                // tracing paper. Unlike loadImage_Click, no zoom border is disabled here.
                this.imgTemplate.Opacity = 1;
                imgTemplate.Visibility = Visibility.Visible;
                imgInput.Opacity = 0.25;
              
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Marks the contour direction.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void markDirection_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
            markedDirectionIsOn = true;
        }

        /// <summary>
        /// Adds the contour to the areacontour list for the current area. 
        /// The finalise area button will work to save and create the area as a whole.
        /// But you can save incrementally to make sure nothing get lost. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addContour_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // X == 0 serves as "not set", so a direction clicked exactly on the left edge also
                // counts as unset. NaN comes from dividing by cbSimulate.Width before it has been
                // given a value.
                if (directionOfContour.X == 0 || double.IsNaN(directionOfContour.X))
                {
                    MessageBox.Show("Please also set hair ends before adding contour");
                    return;
                }
                if (currentAreaSelected == -1)
                {
                    MessageBoxResult result = MessageBox.Show("Please select area on where to save the contour at. You could select area by selecting area/contour. Do you want to still go ahead and save contour? If yes then you will need to finalise and save contours individually per area.", "", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (result == MessageBoxResult.No)
                        return;
                }

                // A fresh contour is built only when none is marked. When one is marked and
                // contourSelected is set, the stored slot is replaced by a new Contour built from
                // the edited points.
                if ((currentMarkedContour == null))
                    currentMarkedContour = new WpfHairStudio.Contour(this.normalisedPoints, directionOfContour, cbSimulate.Width, cbSimulate.Height);
                else
                if (this.contourSelected != -1)
                    //Edit the current selected contour.
                    HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex][this.currentAreaSelected][contourSelected] =  new WpfHairStudio.Contour(normalisedPoints, directionOfContour, cbSimulate.Width, cbSimulate.Height);

                // With no area and no contour chosen, the contour goes to areaContours. After a
                // scan that matched nothing, that is newAreaContours, the list finaliseArea turns
                // into a new area.
                if ((contourSelected == -1) && (currentAreaSelected == -1))
                {
                    areaContours.Add(currentMarkedContour);
                    this.tbStatus.Text = "Added New Contour";
                }
                else
                {
                    if (contourSelected == -1)
                    {
                        HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex][currentAreaSelected].Add(currentMarkedContour);
                        this.tbStatus.Text = "Added New Contour to existing style area";
                    }
                    else
                    {
                        this.tbStatus.Text = "Edited Existing contour " + contourSelected + " of existing style";
                    }
                }

                // The polygon state is reset after a successful add. The catch block repeats the
                // same reset, so a failure still discards the drawn polygon and its lines.
                directionOfContour.X = 0;
                selectedPoints.Clear();
                normalisedPoints.Clear();
                this.contourSelected = -1;
                this.currentAreaSelected = -1;
                for (int i = 0; i < lines.Count; i++)
                    cbSimulate.Children.Remove(lines[i]);
                lines.Clear();
                cbSimulate.UpdateLayout();
                cbMarkPolygon.IsChecked = false;
                cbMarkPolygonStyle.IsChecked = false;
                currentMarkedContour = null;

            }
            catch (Exception ex)
            {
                currentMarkedContour = null;
                directionOfContour.X = 0;
                selectedPoints.Clear();
                normalisedPoints.Clear();
                this.contourSelected = -1;
                this.currentAreaSelected = -1;
                for (int i = 0; i < lines.Count; i++)
                    cbSimulate.Children.Remove(lines[i]);
                lines.Clear();
                cbSimulate.UpdateLayout();
                cbMarkPolygon.IsChecked = false;
                cbMarkPolygonStyle.IsChecked = false;
            }
        }

        /// <summary>
        /// Saves the area. THe area handles things like creating the area sets.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void finaliseArea_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "*." + ViewName + "Contours|Marked Contours per Area";
            if (CreateStyle.rootFolder != null && CreateStyle.rootFolder != "")
                dlg.InitialDirectory = CreateStyle.rootFolder;
            else
                dlg.InitialDirectory = HairAreaManager.AreaData + "\\AreaData" +  "\\HairStyles";
            if (dlg.ShowDialog() == true)
            {
                

                string areaname = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName);
                // The file name without its extension must be one of Areanames, for example
                // "...\\5a.SideContours" gives "5a". ProcessArea relies on this check for its
                // Array.IndexOf lookups never returning -1.
                if (Array.IndexOf(HairAreaManager.Areanames, areaname) == -1)
                {
                    System.Windows.MessageBox.Show("Incorrect area name. Please enter only valid area names like 1, 2, 3, 4, 5a, 5b, 6a, 6b, or 7.");
                    return;
                }


                Area newArea = null;
                bool isNewArea = false;
                // Style marking builds a new Area from the collected contours. Plain marking
                // reuses the existing area at currentAreaSelected. When both are checked, newArea
                // ends up as the existing area while isNewArea stays true.
                if (this.cbMarkPolygonStyle.IsChecked)
                {
                    newArea = new Area(areaname + "." + ViewName, areaContours);
                    isNewArea = true;
                }
                if (this.cbMarkPolygon.IsChecked)
                {
                    newArea = HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex][currentAreaSelected];
                }
                if (newArea != null)
                    ProcessArea(newArea, areaname, dlg.FileName, isNewArea);
                else
                    System.Windows.MessageBox.Show("Nothing to save");
                cbMarkPolygon.IsChecked = false;
                this.cbMarkPolygonStyle.IsChecked = false;
                // Both fields get the same new list, which keeps the alias set up in the
                // constructor. Later contours then do not go into the list just handed to the
                // Area.
                this.areaContours = newAreaContours = new List<Contour>();
                this.currentMarkedContour = null;

            }
            // The zoom border is re-enabled whether or not the dialog was confirmed.
            this.zoomBorder.disableTemporarily = false;
        }

      

        /// <summary>
        /// It process the Area and saves it to the harddisk.
        /// It also load the default hair length. Please note, the contour should be changed if image get changed.
        /// </summary>
        /// <param name="newArea"></param>
        /// <param name="areaname"></param>
        /// <param name="filename"></param>
        /// <param name="isNewArea"></param>
        private  void ProcessArea(Area newArea, string areaname, string filename, bool isNewArea)
        {
            // Area creation and saving run on a worker thread, so the handler returns before the
            // file is written.
            Task.Factory.StartNew(() =>
            {
                HairTransplantMainControl.Current.progress.ShowScreen(true);
                HairTransplantMainControl.Current.progress.setStatus("[Info :] Creating the area " + areaname + " for the hair styles... please wait...");
                if (isNewArea)
                {
                    HairTransplantMainControl.Current.progress.setStatus("[Info :] Creating the area " + areaname + " for the hair styles... please wait...");
                    // The area index is valid here because finaliseArea already rejected names
                    // missing from Areanames.
                    newArea.Create( HairAreaManager.defaultHairLength[ImageIndex][Array.IndexOf(HairAreaManager.Areanames, areaname)]);
                    newArea.completeArea = HairAreaManager.CompleteAreasContour[ImageIndex][Array.IndexOf(HairAreaManager.Areanames, areaname)];
                }
                else
                {
                    HairTransplantMainControl.Current.progress.setStatus("[Info :] Applying changes to the area " + areaname + " for the hair styles... please wait...");
                    string fileRoot = System.IO.Path.GetDirectoryName(filename);
                    try
                    {
                        // The lengths file sits next to the chosen file. Line i gives the length
                        // of area i as its last space-separated token, for example "5a 12.5" gives
                        // 12.5. A missing file, a token that does not parse, or more lines than
                        // areas all fall back to the default lengths.
                        string[] content = System.IO.File.ReadAllLines(fileRoot + "\\hairLengthsAreaWise." + HairAreaManager.ImagesName[ImageIndex]);
                        double[] hairLengths = new double[HairAreaManager.Areanames.Length];
                        for (int i = 0; i < content.Length; i++)
                        {
                            string[] parts = content[i].Split(' ');
                           
                            hairLengths[i] = double.Parse(parts[parts.Length - 1]);
                        }
                        newArea.Create(hairLengths[Array.IndexOf(HairAreaManager.Areanames, areaname)]);

                    }
                    catch (Exception ex)
                    {
                        newArea.Create(HairAreaManager.defaultHairLength[ImageIndex][Array.IndexOf(HairAreaManager.Areanames, areaname)]);
                    }
                }
                HairTransplantMainControl.Current.progress.setStatus("[Info :] Finishing... please wait...");
                HairTransplantMainControl.Current.progress.CloseScreen();




                // An extension is appended only when the user typed none, so "5a" becomes
                // "5a.SideContours" while "5a.bin" is kept as typed.
                string extension = System.IO.Path.GetExtension(filename);
                if ( extension == null || extension == "")
                {
                    filename = filename + "." + ViewName + "Contours";
                }
                newArea.SaveCompleteToBinaryFormat(filename);
                System.Windows.MessageBox.Show("Successfully saved the file at " + filename);
                if (isNewArea)
                {
                    try
                    {
                        // Only newly created areas are placed into the current style. A failure
                        // here is ignored, and the file above has already been written.
                        CreateStyle.currentStyle[ImageIndex][Array.IndexOf(HairAreaManager.Areanames, areaname)] = newArea;
                    } catch(Exception ex) { }
                }
            });
        }

        private void cbMarkPolygonStyle_Checked(object sender, RoutedEventArgs e)
        {
             this.zoomBorder.disableTemporarily = true;
            
            
        }


        /// <summary>
        /// For changing the direction of the contour.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void changeDirection_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
            this.markedDirectionIsOn = true;
            this.zoomBorder.disableTemporarily = false;
        }

        /// <summary>
        /// Let you add a new contour to the current area. It may cause an overlap if the contour is same. Ideally this should not be used now. 
        /// THe correct way of doing it is to change the contour.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addNewContour_Click(object sender, RoutedEventArgs e)
        {
            if (selectedPoints.Count != 0)
            {
                MessageBoxResult result = MessageBox.Show("Do you want to erase the current unsaved contour", "", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.No)
                    return;
            }
            selectedPoints.Clear();
            this.normalisedPoints.Clear();
            for (int i = 0; i < lines.Count; i++)
                this.cbSimulate.Children.Remove(lines[i]);
            cbSimulate.UpdateLayout();
            lines.Clear();
            this.zoomBorder.disableTemporarily = false;
            this.contourSelected = -1;
            // Turning marking on with contourSelected at -1 makes the next addContour append a
            // contour rather than replace one.
            cbMarkPolygon.IsChecked = true;
            this.zoomBorder.disableTemporarily = true;
        }

        /// <summary>
        /// It load the contour and let you change it. You could add a new point, but its tricky cause, you don;t know at which direction it will add the points.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void changeContour_Click(object sender, RoutedEventArgs e)
        {
            if (currentMarkedContour == null)
            {
                MessageBox.Show("Please place a mouse on the contour before");
                return;
            }

            if (selectedPoints.Count != 0)
            {
                MessageBoxResult result = MessageBox.Show("Do you want to erase the current unsaved contour", "", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.No)
                    return;
            }
            // Both lists are rebuilt as copies: screen points for drawing and normalised points
            // for saving. Edits therefore leave the stored contour untouched until addContour
            // writes a new one.
            this.selectedPoints = new List<System.Windows.Point>(currentMarkedContour.getContourGeometryForImage(RenderSize));
            this.normalisedPoints = new List<System.Windows.Point>(currentMarkedContour);
            for (int i = 0; i < lines.Count; i++)
                this.cbSimulate.Children.Remove(lines[i]);
            cbSimulate.UpdateLayout();
            lines.Clear();
            //Draw the same polygon again to make sure you could change or reuse it.
            for (int i = 0; i < selectedPoints.Count - 1; i++)
            {


                System.Windows.Shapes.Line l = new System.Windows.Shapes.Line();
                l.X1 = selectedPoints[i].X;
                l.Y1 = selectedPoints[i].Y;
                l.X2 = selectedPoints[i + 1].X;
                l.Y2 = selectedPoints[i + 1].Y;
                lines.Add(l);
                l.Stroke = System.Windows.Media.Brushes.Green;
                l.StrokeThickness = 5;
                System.Windows.Controls.Panel.SetZIndex(l, 5);
                cbSimulate.Children.Add(l);
                cbSimulate.UpdateLayout();
            }

            // Further clicks now append to the loaded points, and finaliseArea treats this as an
            // existing area.
            cbMarkPolygon.IsChecked = true;

        }

        /// <summary>
        /// Create the hair covring by generating roots first, on the contour.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbGenerate_Click(object sender, RoutedEventArgs e)
        {
            // An area and a contour inside it must both be chosen before generation can start.
            if ((contourSelected == -1 || currentMarkedContour == null) || (currentAreaSelected == -1))
            {
                MessageBox.Show("Please choose contour within an area");
                return;
            }
            string res = tbResolution.Text;
            double len;
            if (!double.TryParse(tbhairLength.Text, out len))
            {
                MessageBox.Show("Please enter hair length as a decimal value");
                return;
            }
            int FD = HairAreaManager.hmanager.rows[currentAreaSelected].FD;
            // Width and Height are read here on the UI thread and copied into locals, because WPF
            // elements throw when their properties are read from the worker thread below. carea
            // and c are copied too, so a mouse move that resets the selection during generation
            // does not change the target area.
            double w = cbSimulate.Width;
            double h = cbSimulate.Height;
            int carea = this.currentAreaSelected;
            int c = contourSelected;
            // -1 is the default and +1 is used when the mirror option is checked, and the value is
            // passed on to generateHairs.
            int sign = -1;
            if (this.cbmirrorCurve.IsChecked.Value == true)
                sign = 1;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The resolution text is split inside the task, so malformed input such as "5"
                    // or "a,b" is reported as "Generation failed" in the status bar instead of a
                    // dialog. "5,5" gives a root spacing vector of (5, 5).
                    string[] parts = res.Split(',');
                    this.Dispatcher.Invoke(() => tbStatus.Text = "Generating roots...");
                    currentMarkedContour.GenerateRootsOfHairCovering(new System.Windows.Vector(double.Parse(parts[0]), double.Parse(parts[1])));
                    this.Dispatcher.Invoke(() => tbStatus.Text = "Growing hairs...");
                    currentMarkedContour.generateHairs(len, sign);
                    this.Dispatcher.Invoke(() => tbStatus.Text = "Rendering hairs...");
                    // The whole area's sector is regenerated from all of that area's contours.
                    HairAreaManager.hmanager.hairsSectors[HairAreaManager.CurrentStyleIndex][ImageIndex][carea].RegenerateContourHairs(HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex][carea], w, h, true);
                    HairAreaManager.hmanager.ChangeHairColor(selectedColor);

                    this.Dispatcher.Invoke(() => tbStatus.Text = "Generation completed");
                }
                catch (Exception ex) { this.Dispatcher.Invoke(() => tbStatus.Text = "Generation failed: " + ex.Message); }

            });
        }



        /// <summary>
        /// Enables selecting an area/contour with the mouse.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectContour_Checked(object sender, RoutedEventArgs e)
        {
            // While selection is on, the click handlers restore the Pen cursor instead of Arrow.
            this.zoomBorder.disableTemporarily = true;
            Mouse.OverrideCursor = Cursors.Pen;
        }

        /// <summary>
        /// Disables selecting an area/contour with the mouse.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectContour_Unchecked(object sender, RoutedEventArgs e)
        {
            this.zoomBorder.disableTemporarily = false;
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            if (ImageIndex == 0)
                HairTransplantMainControl.Current.zoomBorderSide.disableTemporarily = true;
            if (ImageIndex == 1)
                HairTransplantMainControl.Current.zoomBorderTop.disableTemporarily = true;
            if (ImageIndex == 2)
                HairTransplantMainControl.Current.zoomBorderBack.disableTemporarily = true;
        }

        private void MenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            if (ImageIndex == 0)
                HairTransplantMainControl.Current.zoomBorderSide.disableTemporarily = false;
            if (ImageIndex == 1)
                HairTransplantMainControl.Current.zoomBorderTop.disableTemporarily = false;
            if (ImageIndex == 2)
                HairTransplantMainControl.Current.zoomBorderBack.disableTemporarily = false;
        }

        /// <summary>
        /// Moves the image one step through the zoom border.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btPlusHorizontal_Click(object sender, RoutedEventArgs e)
        {
            this.zoomBorder.child_MouseWheel(1.0, true, false);
        }

        private void btNegativeHorizontal_Click(object sender, RoutedEventArgs e)
        {
            this.zoomBorder.child_MouseWheel(-1.0, true, false);
        }

        private void btPlusVertical_Click(object sender, RoutedEventArgs e)
        {
            this.zoomBorder.child_MouseWheel(1.0, false, true);
        }

        private void btNegativeVertical_Click(object sender, RoutedEventArgs e)
        {
            this.zoomBorder.child_MouseWheel(-1.0, false, true);
        }

        /// <summary>
        /// Selects the area manually and lists its contours.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbAreaNoManual_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.currentAreaSelected = this.cbAreaNoManual.SelectedIndex;
            currentMarkedContour = null;
            List<string> contoursNo = new List<string>();
            // An index of -1 after the selection is cleared skips the loop, leaving the contour
            // list empty.
            for (int i = 0; currentAreaSelected != -1 && i < HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex][currentAreaSelected].Count; i++)
            {
                contoursNo.Add(i.ToString());
            }
            this.cbContourNoManual.ItemsSource = contoursNo;
            this.cbContourNoManual.Items.Refresh();
        }

        private void cbContourNoManual_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection becomes -1 when the ItemsSource is replaced, and nothing is selected
            // then.
            if (this.cbContourNoManual.SelectedIndex == -1) return;
            this.contourSelected = this.cbContourNoManual.SelectedIndex;
            // Both indexes are read from the combos so they describe the same area.
            this.currentAreaSelected = cbAreaNoManual.SelectedIndex;
            this.currentMarkedContour = HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][ImageIndex][currentAreaSelected][cbContourNoManual.SelectedIndex];
            
        }

       


        private List<string> TransformSteps = new List<string>();
        /// <summary>
        /// This is the position of 1.0 in the scale combos, used by the reset.
        /// </summary>
        private int scale1Index = 0;

        /// <summary>
        /// The transformation applied to the image.
        /// </summary>
        public TransformGroup imageTransform = new TransformGroup();

        /// <summary>
        /// Save image configuration. 
        /// </summary>
        public void SaveConfiguration()
        {
            try
            {
                string root = HairAreaManager.AreaData;
                // Value composes all children into one matrix, so only that product is saved.
                // After loading, the group holds a single MatrixTransform.
                string xml = SerializeObject(this.imageTransform.Value);
                if (!Directory.Exists(root))
                    Directory.CreateDirectory(root);
                File.WriteAllText(root + "\\CameraCalibrationMainSystem" + ".xml", xml);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Load the image configuration.
        /// </summary>
        public void LoadConfiguration()
        {
            try
            {
                string root = HairAreaManager.AreaData;
                if (File.Exists(root + "\\CameraCalibrationMainSystem" + ".xml"))
                {
                    // Only the field is replaced here. cbSimulate shows the loaded matrix once the
                    // next ApplyTransform assigns it.
                    this.imageTransform = ImageControl.deserialiseObject(root + "\\CameraCalibrationMainSystem" + ".xml");
                }
            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// Deserialise the image transformation transform to get the completed transform group.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static TransformGroup deserialiseObject(string filename)
        {
            XmlSerializer reader = new XmlSerializer(typeof(Matrix));
            TransformGroup res = new TransformGroup();

            Matrix currentOne;
            using (StreamReader text = System.IO.File.OpenText(filename))
                currentOne = (Matrix)reader.Deserialize(text);
            res.Children.Add(new MatrixTransform(currentOne));
            return res;
        }

        /// <summary>
        /// Perform serialisation.
        /// </summary>
        /// <param name="toSerialize"></param>
        /// <returns></returns>
        public static string SerializeObject(Matrix toSerialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());

            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Clear transformation steps.
        /// </summary>
        public void ClearTransformSteps()
        {
            TransformSteps.Clear();
            imageTransform = new TransformGroup();
        }

        /// <summary>
        /// Simple transformation function. 
        /// </summary>
        /// <param name="command"></param>
        /// <param name="value"></param>
        public void ApplyTransform(string command, params double[] value)
        {
            // newOne is the live group, not a copy, so each call appends a child and transforms
            // accumulate in call order. Picking scale 0.5 twice gives 0.25.
            TransformGroup newOne = imageTransform;
            // The substrings are tested in this order, so any command containing "RO" is treated
            // as a rotation. FlipH negates Y and FlipV negates X, both about the origin. An
            // unknown command adds nothing but still reassigns the group.
            if (command.ToUpper().Contains("RO"))
                newOne.Children.Add(new RotateTransform(value[0], value[1], value[2]));
            else if (command.ToUpper().Contains("TRA"))
                newOne.Children.Add(new TranslateTransform(value[0], value[1]));
            else if (command.ToUpper().Contains("FLIPH"))
                newOne.Children.Add(new ScaleTransform(1, -1));
            else if (command.ToUpper().Contains("FLIPV"))
                newOne.Children.Add(new ScaleTransform(-1, 1));
            else if (command.ToUpper().Contains("SCALEH"))
                newOne.Children.Add(new ScaleTransform(value[0], 1));
            else if (command.ToUpper().Contains("SCALEV"))
                newOne.Children.Add(new ScaleTransform(1, value[0]));
            cbSimulate.LayoutTransform = newOne;
        }

        /// <summary>
        /// Reset the image transform to identity transform.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmAlignreset_Click(object sender, RoutedEventArgs e)
        {
            // The combos are reset before ClearTransformSteps, so any scale-1 transform their
            // SelectionChanged handlers append is discarded along with the rest.
            cbScaleH.SelectedIndex = scale1Index;
            cbScaleV.SelectedIndex = scale1Index;
            ClearTransformSteps();
            // Clearing the rotation items lets populateCustom and populateACustom refill them. It
            // also clears the selection, which is why their handlers guard against a null value.
            cbClockwiseRot.Items.Clear();
            cbAClockwiseRot.Items.Clear();
            this.cbSimulate.LayoutTransform = Transform.Identity;

        }

        /// <summary>
        /// Flip horizontal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hzFlip_Click(object sender, RoutedEventArgs e)
        {
            ApplyTransform("FlipH");
        }

        private void vrFlip_Click(object sender, RoutedEventArgs e)
        {
            ApplyTransform("FlipV");
        }

        /// <summary>
        /// Rotate the image clockwise. The 90, 180 and 270 degree rotations are hardcoded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rt90_Click(object sender, RoutedEventArgs e)
        {
            ApplyTransform("Rotate", 90.0, cbSimulate.Width / 2.0, cbSimulate.Height / 2.0);
        }

        private void rt180_Click(object sender, RoutedEventArgs e)
        {
            ApplyTransform("Rotate", 180.0, cbSimulate.Width / 2.0, cbSimulate.Height / 2.0);
        }

        private void rt270_Click(object sender, RoutedEventArgs e)
        {
            ApplyTransform("Rotate", 270.0, cbSimulate.Width/2.0, cbSimulate.Height/2.0);
        }

        private void rtCS_Click(object sender, RoutedEventArgs e)
        {
            populateCustom();
        }

        private void cbClockwiseRot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbClockwiseRot.SelectedValue == null) return;
            ApplyTransform("Rotate", (double)cbClockwiseRot.SelectedValue, cbSimulate.Width / 2.0, cbSimulate.Height / 2.0); ;

        }

        /// <summary>
        /// Anticlockwise rotation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rtA90_Click(object sender, RoutedEventArgs e)
        {
            ApplyTransform("Rotate", -90.0, cbSimulate.Width / 2.0, cbSimulate.Height / 2.0);
        }

        private void rtA180_Click(object sender, RoutedEventArgs e)
        {
            ApplyTransform("Rotate", -180.0, cbSimulate.Width / 2.0, cbSimulate.Height / 2.0);
        }

        private void rtA270_Click(object sender, RoutedEventArgs e)
        {
            ApplyTransform("Rotate", -270.0, cbSimulate.Width / 2.0, cbSimulate.Height / 2.0);
        }

        private void rtACS_Click(object sender, RoutedEventArgs e)
        {
            populateACustom();
        }

        private void populateCustom()
        {
            if (cbClockwiseRot.Items.Count > 0)
                return;
            // Fills 0, 2, ..., 88, which is 45 entries. The guard above stops repeated clicks from
            // adding duplicates.
            for (double d = 0; d < 90; d += 2)
                cbClockwiseRot.Items.Add(d);
        }
        private void populateACustom()
        {
            if (cbAClockwiseRot.Items.Count > 0)
                return;
            for (double d = 0; d < 90; d += 2)
                cbAClockwiseRot.Items.Add(d);
        }




        private void cbAClockwiseRot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbAClockwiseRot.SelectedValue == null) return;
            ApplyTransform("Rotate", -(double)cbAClockwiseRot.SelectedValue, cbSimulate.Width / 2.0, cbSimulate.Height / 2.0); ;
        }




        /// <summary>
        /// Scaling the x to y  independently.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbScaleH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyTransform("ScaleH", (double)cbScaleH.SelectedValue);
        }

        private void cbScaleV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyTransform("ScaleV", (double)cbScaleV.SelectedValue);
        }

        public void populateScaling()
        {
            int i = 0;
            // Repeated addition of 0.05 drifts away from exact decimals, so 1.0 is matched with a
            // 0.001 tolerance instead of ==. It sits at index 19, and selecting it leaves the
            // default scale unchanged.
            for (double d = 0.05; d < 2; d += 0.05)
            {
                cbScaleH.Items.Add(d);
                cbScaleV.Items.Add(d);
                if (Math.Abs(d - 1) < 0.001)
                {
                    cbScaleH.SelectedIndex = i;
                    cbScaleV.SelectedIndex = i;
                    scale1Index = i;
                }
                i++;
            }
        }
    }
}
