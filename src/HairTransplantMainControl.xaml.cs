/*
 * Simulates hair on side, top and back photographs and turns the result into a patient report. The
 * constructor loads the three template images and scales hair thickness to the screen width.
 * hairManagerInitialise then loads the styles on a background task and builds one slider per hair
 * area on the UI thread. After that, the area sliders and the main slider sSlider keep each other
 * in step through the flags changeValues, fromMainBar and AlreadyChanging. A three-handle Bezier
 * canvas edits the curve of the selected picture, area and contour, and generateDoc saves the
 * images and counts into a PDF that can then be printed.
 */
namespace WpfHairStudio
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.IO;
	using System.Threading.Tasks;

	/// <summary>
	/// Interaction logic for HairTransplantMainControl.xaml
	/// </summary>
	public partial class HairTransplantMainControl : UserControl
	{
		/// <summary>
		/// Set in the constructor to 0.8 times the screen width over 1366, so a 1366 px screen
		/// gives 0.8 and a 1920 px screen gives about 1.12.
		/// </summary>
		public static double hairThicknessMultiplier=1;
		/// <summary>
		/// Holds the last constructed instance, through which its own splash screen is reached.
		/// </summary>
		public static HairTransplantMainControl Current;
		/// <summary>
		/// Assigned from HairAreaManager.hmanager inside the loading task of hairManagerInitialise
		/// and null before that, so every handler that uses it depends on that load having run.
		/// </summary>
		public HairAreaManager hmgr;
        private Random r = new Random();
		/// <summary>
		/// Set true only at the end of the UI setup; cbStyleSelector_SelectionChanged checks it
		/// before it reads FUHairSliders.
		/// </summary>
		public bool loadedAppCompletely=false;

		public HairTransplantMainControl()
		{
			
			InitializeComponent();
			Current = this;
			// The label order matches the row index of hmgr.rows; initialiseTBs and OnSliderMove
			// index this array by that row index.
			tbHairs = new TextBlock[] { tb1, tb2, tb3, tb4, tb5a, tb5b, tb6a, tb6b, tb7 };
			progress = new SplashScreen();
			
			// Indices 0, 1 and 2 are Side, Top and Back, the same order generateDoc uses for its
			// image controls.
			Side.loadTemplateImage(0, "Side", HairAreaManager.AreaData + "\\Icons\\SideTemplate.png");
			Top.loadTemplateImage(1, "Top", HairAreaManager.AreaData + "\\Icons\\TopTemplate.png");
			TopTemplated.Source = Top.imgTemplate.Source;
			Back.loadTemplateImage(2, "Back", HairAreaManager.AreaData + "\\Icons\\BackTemplate.png");

			this.zoomBorderSide.disableRightClick = true;
			this.zoomBorderTop.disableRightClick = true;
			this.zoomBorderBack.disableRightClick = true;
			hairThicknessMultiplier = 0.8 * System.Windows.SystemParameters.PrimaryScreenWidth / 1366;
			// The field initializer has already set this to 0.5, so the result is 0.5 times the
			// multiplier, for example 0.4 on a 1366 px screen.
			currentHairThickness = hairThicknessMultiplier * currentHairThickness;
		}
		/// <summary>
		/// When false, sSlider_ValueChanged only displays the new total and does not spread it over
		/// the area sliders.
		/// </summary>
		bool changeValues = true;
		/// <summary>
		/// Holds one slider per row of hmgr.rows and is created in hairManagerInitialise, so it is
		/// null until then.
		/// </summary>
		SliderCustom[] FUHairSliders;
		TextBlock[] tbHairs;
		public SplashScreen progress;
		
		
		/// <summary>
		/// Places each area label at the middle region of its row in the top view (regions index
		/// 1), scaled by the size of Top.cbSimulate. Rows 0 to 2 use 0.95 of Y and the others use
		/// 0.84; for example, center (0.5, 0.4) on a 400x300 canvas gives left 190 and top 114, or
		/// 100.8 for later rows. Any exception hides that label and the loop moves on.
		/// </summary>
		private void initialiseTBs()
		{
		
			for (int i = 0; i < hmgr.rows.Count; i++)
			{
				try
				{
					int topView = 1;
					// p is the middle index; for an empty list p is 0, the check fails and the
					// label keeps its position.
					int p = HairAreaManager.regions[topView][i].Count / 2;
					if (p < HairAreaManager.regions[topView][i].Count)
					{
						Canvas.SetLeft(tbHairs[i], 0.95 * HairAreaManager.regions[topView][i][p].center.X * Top.cbSimulate.Width);
						if (i < 3)
							Canvas.SetTop(tbHairs[i], 0.95 * HairAreaManager.regions[topView][i][p].center.Y * Top.cbSimulate.Height);
						else
							Canvas.SetTop(tbHairs[i], 0.84 * HairAreaManager.regions[topView][i][p].center.Y * Top.cbSimulate.Height);
					}
					tbHairs[i].UpdateLayout();
				}
				catch (Exception v)
				{
					tbHairs[i].Visibility = System.Windows.Visibility.Hidden;
				}
			}
			HairMap.UpdateLayout();
		}
		/// <summary>
		/// Loading runs on a Task so the splash screen can show progress. All control work is sent
		/// back with Dispatcher.BeginInvoke, because WPF controls may only be touched on their own
		/// thread.
		/// </summary>
		public void hairManagerInitialise(bool showPopupScreen=true)
		{
			if(showPopupScreen)
                progress.ShowScreen(true);

			new Task(() =>
			{
                progress.setStatus("[Info :] Loading all hair styles... please wait...");
				HairAreaManager.initialiseHairAreaManager();
				HairAreaManager.InitialiseStylePanel();
				hmgr = HairAreaManager.hmanager;

				progress.setStatus("[Info :] Coloring and Shaping hair styles... please wait...");
				// Color and thickness are applied to the loaded styles before any slider or label
				// exists.
				hmgr.ChangeHairColor(System.Windows.Media.Color.FromArgb(255, 0, 0, 0));
				hmgr.ChangeHairThickness(currentHairThickness);

				progress.setStatus("[Info :] Loaded all hair styles ");
				progress.setStatus("[Info :] Initialising UI ");
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					int column = 0;
					
					int row = 0;
					// One slider per row; the same rows fill cbHairCurviness, so its SelectedIndex
					// is a row index and becomes SelectedAreaHair.
					FUHairSliders = new SliderCustom[hmgr.rows.Count];
					cbHairCurviness.Items.Clear();
					for (int i = 0; i < FUHairSliders.Length; i++)
					{
						FUHairSliders[i] = new SliderCustom();
						// Each slider gets its own index i and OnSliderMove as its callback, which
						// is how a slider move reaches hmgr.ChangeHairUnit.
						FUHairSliders[i].setParameter(i, hmgr.rows[i].Area, hmgr.rows[i], OnSliderMove);
						Grid.SetRow(FUHairSliders[i], row);
						Grid.SetColumn(FUHairSliders[i], column);
						row++;
						// row only reaches rows.Count after the last slider, so every slider stays
						// in column 0 with one grid row each. The XAML defines nine rows.
						if (row >= hmgr.rows.Count)
						{
							row = 0;
							column++;
						}
						gridslidersFU.Children.Add(FUHairSliders[i]);
						cbHairCurviness.Items.Add(hmgr.rows[i].Area);

						// Together with the next check, CD starts checked on rows 0, 1 and 2 only.
						if (i == 1 || i == 2)
							FUHairSliders[i].CD.IsChecked = true;
						if (i == 0)
							FUHairSliders[i].CD.IsChecked = true;
                }
					cbHairCurviness.Items.Refresh();
					cbHairCurviness.UpdateLayout();
					gridslidersFU.UpdateLayout();

				
					cbStyleSelector.ItemsSource = HairAreaManager.styles;
					cbStyleSelector.Items.Refresh();
					cbStyleSelector.UpdateLayout();
					// Selecting index 0 can raise cbStyleSelector_SelectionChanged and so
					// hmgr.ChangeStyle(0). loadedAppCompletely is still false at that point, so no
					// slider values are reapplied then.
					cbStyleSelector.SelectedIndex = 0;
					cbStyleSelector.UpdateLayout();
					
                    
                    initialiseTBs();
					
                    progress.setStatus("[Info :] Finished... ");
					Current.progress.setProgressBar(100);
						
						
                
					progress.CloseScreen();

					// From here on, a style change reapplies the area slider values.
					loadedAppCompletely = true;
					
                }));
			}).Start();
        }
		/// <summary>
		/// Sets the hair units for one area, updates its map label, and, unless the move came from
		/// the main bar, sums every area's tbValue text into the total. For example, areas showing
		/// 100, 250 and 0 move sSlider to 350.
		/// </summary>
		private void OnSliderMove(int index,string toShow,RoutedPropertyChangedEventArgs<double> e)
        {


            hmgr.ChangeHairUnit(index, (int)e.NewValue);

			tbHairs[index].Text = toShow;

			

			if (!fromMainBar)
			{
				int count = 0;
				for (int i = 0; i < FUHairSliders.Length; i++)
					count += Int32.Parse(FUHairSliders[i].tbValue.Text);
				tbCounter.Text = count + "";
				// Tells the ValueChanged raised by the next line to show the new total without
				// pushing it back out to the area sliders. The flag is set back to true after, since
				// an unchanged value raises no event.
				changeValues = false;
				sSlider.Value = count;
				changeValues = true;
			}
		}
		
		
		/// <summary>
		/// True while sSlider_ValueChanged moves the area sliders, so OnSliderMove does not
		/// recompute a total and feed it back into sSlider.
		/// </summary>
		bool fromMainBar = false;
		/// <summary>
		/// Shows the value, then, unless it is re-entered or told not to, moves each selected area
		/// slider to the fraction Value/Maximum; 500 of 2000 sets each bar at 0.25.
		/// </summary>
		private void sSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			tbValue.Text = ((int)e.NewValue) + "";
			tbCounter.Text = ((int)e.NewValue) + "";
			
		

			if (AlreadyChanging) return;
			AlreadyChanging = true;

			if (changeValues)
			{
				fromMainBar = true;
				for (int i = 0; i < FUHairSliders.Length; i++)
				{
					if (FUHairSliders[i].cSelect.IsChecked.Value)
						FUHairSliders[i].setBarAt(sSlider.Value / sSlider.Maximum);
				}
				fromMainBar = false;
			}
			else
				changeValues = true;
			AlreadyChanging = false;
			
		}

		private void GridSplitter_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}
		/// <summary>
		/// Blocks sSlider_ValueChanged from running inside itself while it moves area sliders.
		/// </summary>
		bool AlreadyChanging = false;
		/// <summary>
		/// Together with the other handle flags, this is set when its handle is dragged with the
		/// left button down, and cleared by BezierCanvas_MouseMove once the button is up.
		/// </summary>
		bool bezierHandle1Over = false;
		bool bezierHandle2Over = false;
		/// <summary>
		/// A value of -1 means no area is chosen; otherwise it is a row index into hmgr.rows and
		/// the area level of HairStylesProfile.
		/// </summary>
		int SelectedAreaHair =-1;
		private void bezierHandle1_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				bezierHandle1Over = true;
			}
		}
		private void bezierHandle2_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				bezierHandle2Over = true;
			}
		}
		/// <summary>
		/// Records the chosen area, lists contour numbers "0" to n-1 for the current style, picture
		/// and area, and puts the three handles and sampleBezier back to their defaults: the
		/// handles at top 35 with left 20, 40 and 50, and the curve points at the same X with Y 0.
		/// </summary>
		private void cbHairCurviness_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SelectedAreaHair = cbHairCurviness.SelectedIndex;
			if (cbPicture.SelectedIndex == -1) return;
			List<String> cArray = new List<string>();
			// HairStylesProfile is indexed by style, then picture, then area, then contour.
			for (int i = 0; i < HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][cbPicture.SelectedIndex][SelectedAreaHair].Count; i++)
			{
				cArray.Add(i + "");
                cbContourNo.ItemsSource = cArray;
				cbContourNo.Items.Refresh();
			}
			Canvas.SetTop(bezierHandle1, 35);
			Canvas.SetLeft(bezierHandle1, 20);
			sampleBezier.Point1 = new Point(20, 0);
			Canvas.SetTop(bezierHandle2, 35);
			Canvas.SetLeft(bezierHandle2, 40);
			sampleBezier.Point2 = new Point(40, 0);
			Canvas.SetTop(bezierHandle3, 35);
			Canvas.SetLeft(bezierHandle3, 50);
			sampleBezier.Point3 = new Point(50, 0);
		
			BezierCanvas.UpdateLayout();
		}
		/// <summary>
		/// Moves the sample curve's end 0.5 left and shortens the selected area's hair by 2.5,
		/// keeping the button disabled while it works.
		/// </summary>
		private void btHairLengthminus_Click(object sender, RoutedEventArgs e)
		{
			btHairLengthminus.IsEnabled = false;
			if (SelectedAreaHair < 0)
			{
				MessageBox.Show("Please select area from above drop down box.");
			}
			else
			{
				sampleBezier.Point3 = sampleBezier.Point3 - new System.Windows.Vector(0.5, 0);

				hmgr.ChangeHairLengthBy(SelectedAreaHair, -2.5);
				BezierCanvas.UpdateLayout();
			}
				btHairLengthminus.IsEnabled = true;
		}
		/// <summary>
		/// Below 0.5 the step is 0.05 with a floor of 0.05; otherwise it is 0.15. For example, 0.6
		/// goes to 0.45, 0.45 to 0.40 and 0.08 to 0.05. The sample path is drawn at three times the
		/// thickness.
		/// </summary>
		private void btHairThicknessminus_Click(object sender, RoutedEventArgs e)
		{
			Current.progress.ShowScreen(true);
			btHairThicknessminus.IsEnabled = false;
			if (currentHairThickness < 0.5)
				currentHairThickness = Math.Max(0.05, currentHairThickness - 0.05);
			else
				currentHairThickness -= 0.15;
			// With the "#.00" format, 0.45 is shown as ".45", because the leading zero is
			// optional.
			Current.progress.setStatus("[Info :] Changing hair thickness to "+ currentHairThickness.ToString("#.00")+" units");
			hmgr.ChangeHairThickness(currentHairThickness);
			hairPath.StrokeThickness = currentHairThickness*3;
			hairPath.UpdateLayout();
			btHairThicknessminus.IsEnabled = true;
		}
		private void btHairThicknessplus_Click(object sender, RoutedEventArgs e)
		{
			Current.progress.ShowScreen(true);
			btHairThicknessplus.IsEnabled = false;
			// Above 0.5 the step is 0.05, otherwise 0.1, so 0.4 goes to 0.5, 0.5 to 0.6 and 0.6 to
			// 0.65.
			if (currentHairThickness > 0.5)
				currentHairThickness += 0.05;
			else
				currentHairThickness += 0.1;
			Current.progress.setStatus("[Info :] Changing hair thickness to "+ currentHairThickness.ToString("#.00") + " units");
			hmgr.ChangeHairThickness(currentHairThickness);
			hairPath.StrokeThickness = currentHairThickness*3;
			hairPath.UpdateLayout();

			btHairThicknessplus.IsEnabled = true;
		}
		private void btHairLengthplus_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedAreaHair < 0)
			{
				MessageBox.Show("Please select area from above drop down box.");
			}
			else
			{
				sampleBezier.Point3 = sampleBezier.Point3 + new System.Windows.Vector(0.5, 0);

				hmgr.ChangeHairLengthBy(SelectedAreaHair, 2.5);
				BezierCanvas.UpdateLayout();
			}
		}
		/// <summary>
		/// While the left button is down and an area is chosen, moves the first flagged handle
		/// (checked in the order 1, 2, 3) to the pointer. It sets the matching curve point to the
		/// pointer minus (10, 35) and sends hmgr a fraction pair for the current picture, area and
		/// contour. Releasing the button clears all flags, which ends the drag.
		/// </summary>
		private void BezierCanvas_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (SelectedAreaHair < 0)
				{
					MessageBox.Show("Please select area from above drop down box.");
				}
				else
				{
					Point p = e.GetPosition(BezierCanvas);
					if (bezierHandle1Over)
					{
						Canvas.SetTop(bezierHandle1, p.Y);
						Canvas.SetLeft(bezierHandle1, p.X);
						double defaultX = 20;
						// defaultX is the handle's default X (20, 40 or 50), 10 is the handle-to-curve
						// X offset, and 35 is the path's Canvas.Top. For handle 1, p=(30,35) gives
						// (0,0) and p=(10,15) gives (1,1).
						double percentageOfXChange = (-p.X + defaultX + 10) / defaultX;
						double percentageOfYChange = (-p.Y + 35) / defaultX;
						sampleBezier.Point1 = new Point(p.X - 10, p.Y - 35);
						bezierHandle1.UpdateLayout();
						hmgr.ChangeHairCurviness1(cbPicture.SelectedIndex, SelectedAreaHair,selectedContourNo, new Point(percentageOfXChange, percentageOfYChange));
						BezierCanvas.UpdateLayout();
					}
					else if (bezierHandle2Over)
					{
						Canvas.SetTop(bezierHandle2, p.Y);
						Canvas.SetLeft(bezierHandle2, p.X);
						bezierHandle2.UpdateLayout();
						// With default 40, p=(50,35) gives (0,0) and p=(10,35) gives (1,0).
						double defaultX = 40;
						double percentageOfXChange = (-p.X + defaultX + 10) / defaultX;
						double percentageOfYChange = (-p.Y + 35) / defaultX;
						sampleBezier.Point2 = new Point(p.X - 10, p.Y - 35);
						hmgr.ChangeHairCurviness2(cbPicture.SelectedIndex,SelectedAreaHair,selectedContourNo, new Point(percentageOfXChange, percentageOfYChange));
						BezierCanvas.UpdateLayout();
					}
					else if (bezierHandle3Over)
					{
						Canvas.SetTop(bezierHandle3, p.Y);
						Canvas.SetLeft(bezierHandle3, p.X);
						bezierHandle2.UpdateLayout();
						// With default 50, p=(60,35) gives (0,0) and p=(35,10) gives (0.5,0.5).
						double defaultX = 50;
						double percentageOfXChange = (-p.X + defaultX + 10) / defaultX;
						double percentageOfYChange = (-p.Y + 35) / defaultX;
						sampleBezier.Point3 = new Point(p.X - 10, p.Y - 35);
						hmgr.ChangeHairCurviness3(cbPicture.SelectedIndex, SelectedAreaHair, selectedContourNo, new Point(percentageOfXChange, percentageOfYChange));
						BezierCanvas.UpdateLayout();
					}
				}
			}
			else
			{
				bezierHandle1Over = false;
				bezierHandle2Over = false;
				bezierHandle3Over = false;
			}
			
		}
		
		/// <summary>
		/// Switches style, then, once loading is complete, reapplies each area's current slider
		/// count to the newly chosen style.
		/// </summary>
		private void cbStyleSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			 
			hmgr.ChangeStyle(cbStyleSelector.SelectedIndex);

			if (loadedAppCompletely)
			{
				for (int i = 0; i < hmgr.rows.Count; i++)
				{
					

					hmgr.ChangeHairUnit(i, (int)FUHairSliders[i].sSlider.Value);
				}
			
			}
        }
        /// <summary>
        /// Starts at 0.5 before the constructor scales it; the thickness buttons change it
        /// afterwards.
        /// </summary>
        double currentHairThickness = 0.5;
		private void colorPicker_Click(object sender, RoutedEventArgs e)
		{
			Top.cpicker_Click(sender, e);
		}
		/// <summary>
		/// Renders the canvas's descendant bounds at 96 dpi. Drawing through a VisualBrush into a
		/// DrawingVisual puts content that sits away from the origin at the top-left of the image.
		/// The size is truncated to whole pixels, and a failure while saving is shown in a message
		/// box instead of being thrown.
		/// </summary>
		public static void SaveControlAsPng(Canvas canvas, string filename)
		{
			Rect bounds = VisualTreeHelper.GetDescendantBounds(canvas);
			double dpi = 96d;
			RenderTargetBitmap rtb = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, dpi, dpi, System.Windows.Media.PixelFormats.Default);
		
			DrawingVisual dv = new DrawingVisual();
			using (DrawingContext dc = dv.RenderOpen())
			{
				VisualBrush vb = new VisualBrush(canvas);
				dc.DrawRectangle(vb, null, new Rect(new Point(), bounds.Size));
			}

			rtb.Render(dv);
			BitmapEncoder pngEncoder = new PngBitmapEncoder();
			pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
			try
			{
				MemoryStream ms = new MemoryStream();
				pngEncoder.Save(ms);
				ms.Close();
				System.IO.File.WriteAllBytes(filename, ms.ToArray());
			}
			catch (Exception err)
			{
				MessageBox.Show(err.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		/// <summary>
		/// Runs off the UI thread and reads controls only through Dispatcher.Invoke. For Side, Top
		/// and Back it copies the original into the patient folder and renders the simulation. It
		/// then saves the hair map, gathers the area counts and total, and writes the PDF through
		/// DocumentManager. Any exception ends up in a message box.
		/// </summary>
		void generateDoc()
		{
			try
			{
				String patientsName = "";
				String baldness = "";
				this.Dispatcher.Invoke(new Action(() =>
				{
					patientsName = tbPatientName.Text;
					baldness = tbBaldness.Text;
				}));
				ImageControl[] cntrl = new ImageControl[] { Side, Top, Back };
				string[] Originals = new string[cntrl.Length];
				string[] processed = new string[cntrl.Length];
				string HairMapImg="";
				// Built in a local and kept in the field only once saved, so Print never takes a
				// report that is still being made or that failed.
				this.document = null;
				DocumentManager document = new DocumentManager(patientsName);
				// Windows file names cannot contain colons, so they become spaces; for example, a
				// time of 10:15:30 gives " 10 15 30".
				string timeNow = " "+DateTime.Now.ToLongTimeString().Replace(':', ' ');
				for (int i = 0; i < HairAreaManager.ImagesName.Length; i++)
				{
					Originals[i] = document.PatientsDirectoryHairStudio + "\\Original "+ HairAreaManager.ImagesName[i]+".png";
					if (cntrl[i].originalFilename != null)
					{
						try
						{
							System.IO.File.Copy(cntrl[i].originalFilename, Originals[i], true); 
						}
						catch (Exception ee)
						{
							// When the copy fails, the report refers to the original file where it
							// already is.
							Originals[i] = cntrl[i].originalFilename;
						}
					}
					// Invoke waits for the UI thread, so processed[i] is filled before the next
					// image starts.
					this.Dispatcher.Invoke(new Action(() =>
					{
						try
						{
							processed[i] = document.PatientsDirectoryHairStudio + "\\Processed " + HairAreaManager.ImagesName[i] + timeNow + ".png";
							HairTransplantMainControl.SaveControlAsPng(cntrl[i].cbSimulate, processed[i]);
						}
						catch (Exception ee)
						{
							MessageBox.Show(ee.Message);
						}
					}));
				}
				int[] FUS = new int[FUHairSliders.Length];
				int TotalFU = 0;
				this.Dispatcher.Invoke(new Action(() =>
				{
					HairMapImg = document.PatientsDirectoryHairStudio + "\\HairMap" + timeNow + ".png";
					HairTransplantMainControl.SaveControlAsPng(HairMap, HairMapImg);

					for (int i = 0; i < FUHairSliders.Length; i++)
					{
						// Unchecked areas are reported as 0, while TotalFU is taken from the main
						// slider as it stands.
						if (FUHairSliders[i].cSelect.IsChecked.Value)
						{
							FUS[i] = Int32.Parse(FUHairSliders[i].tbValue.Text);
						}
						else
							FUS[i] = 0;
					}
					TotalFU = (int)sSlider.Value;

				}));
				document.Inputs(
						patientsName,
						baldness,
						Originals,
						processed,
						HairMapImg,
						hmgr.rows,
						FUS,
						TotalFU
					);
				currentReportName = "Report with "+HairAreaManager.styleNames[HairAreaManager.CurrentStyleIndex] + " " + timeNow + ".pdf";
				if (document.SavePdf(document.PatientsDirectoryHairStudio + "\\" + currentReportName))
					this.document = document;
			}
			catch (Exception ee)
			{
				MessageBox.Show(ee.Message);
			}
		}
		string currentReportName="";
		DocumentManager document;
		/// <summary>
		/// Generation runs on a Task so the window stays responsive while images and the PDF are
		/// written.
		/// </summary>
		private void btGenerateDocument_Click(object sender, RoutedEventArgs e)
		{
			
			if (tbPatientName.Text == "Enter Name")
			{
				MessageBox.Show("Please enter patients name on the top left of GUI");
				return;
			}

			new Task(() =>
			{
				generateDoc();

			}).Start();
			
		}
		
		private void btPrintReport_Click(object sender, RoutedEventArgs e)
		{
			
			if (tbPatientName.Text == "Enter Name")
			{
				MessageBox.Show("Please enter patients name on the top left of GUI");
				return;
			}
			// With no document yet, the report is generated on a task and then printed on the UI
			// thread, which the print dialog needs. Otherwise the last generated report is printed
			// as it stands.
			if(document== null)
				new Task(() =>
				{
					
					generateDoc();
					this.Dispatcher.Invoke(() => document.PrintFile(document.PatientsDirectoryHairStudio, currentReportName));
				}).Start();
			else
				document.PrintFile(document.PatientsDirectoryHairStudio, currentReportName);

		}
		/// <summary>
		/// Shows a cross cursor while picking a color from the image is on.
		/// </summary>
		private void tbColorFromImage_Checked(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Cross;
		}
		private void tbColorFromImage_Unchecked(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Arrow;
		}
		private void bezierHandle3_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				bezierHandle3Over = true;
			}
		}
		bool bezierHandle3Over = false;
		int selectedContourNo = -1;
		/// <summary>
		/// Needs both an area and a contour. It resets the area in hmgr, then takes the first
		/// non-null hair in that contour with a curve. The handles move to that curve's points
		/// shifted by (20, 32), and the sample curve takes the points unshifted; a point at (0, 3)
		/// puts its handle at (20, 35).
		/// </summary>
		private void Reset_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedAreaHair == -1 || selectedContourNo == -1) return;
			hmgr.Reset(SelectedAreaHair);


			if (selectedContourNo == -1) return;
			if (HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][cbPicture.SelectedIndex][SelectedAreaHair][selectedContourNo].hairs == null ||
				HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][cbPicture.SelectedIndex][SelectedAreaHair][selectedContourNo].hairs.Count == 0)
				return;
			
			Hair h = null;
			int i = 0;
			// Skips entries that are null or have no curve until one with a curve is found.
			while (h == null || h.besierCurveDrawing == null)
				h = HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][cbPicture.SelectedIndex][SelectedAreaHair][selectedContourNo].hairs[i++];
			Vector vectorMove = new Vector(20,32);
			Point p1 = h.besierCurveDrawing.Point1 + vectorMove;
			Point p2 = h.besierCurveDrawing.Point2 + vectorMove;
			Point p3 = h.besierCurveDrawing.Point3 + vectorMove;
			Canvas.SetTop(bezierHandle1, p1.Y);
			Canvas.SetLeft(bezierHandle1, p1.X);
			sampleBezier.Point1 = h.besierCurveDrawing.Point1;

			Canvas.SetTop(bezierHandle2, p2.Y);
			Canvas.SetLeft(bezierHandle2, p2.X);
			sampleBezier.Point2 = h.besierCurveDrawing.Point2;


			Canvas.SetTop(bezierHandle3, p3.Y);
			Canvas.SetLeft(bezierHandle3, p3.X);
			sampleBezier.Point3 = h.besierCurveDrawing.Point3;
			BezierCanvas.UpdateLayout();
			hairPath.UpdateLayout();
		}
		/// <summary>
		/// Rebuilds the contour list once both a picture and an area are chosen.
		/// </summary>
		private void cbPicture_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbPicture.SelectedIndex == -1 || SelectedAreaHair == -1) return;
			List<String> cArray = new List<string>();
			for (int i = 0; i < HairAreaManager.HairStylesProfile[HairAreaManager.CurrentStyleIndex][cbPicture.SelectedIndex][SelectedAreaHair].Count; i++)
			{
				cArray.Add(i + "");
				cbContourNo.ItemsSource = cArray;
				cbContourNo.Items.Refresh();
			}
		}
		public void Dispose()
        {

        }

        /// <summary>
        /// Choosing a contour runs Reset_Click at once, which ignores its arguments, so the handles
        /// jump to that contour's first curve.
        /// </summary>
        private void cbContourNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			selectedContourNo = cbContourNo.SelectedIndex;
			Reset_Click(sender, null);

		}
		/// <summary>
		/// Maps the choices 0 to 3 to 1.5, 2, 2.2 and 2.5 hairs per unit and leaves the value
		/// unchanged for any other index. Lowering sSlider by 1 then raises its ValueChanged, so
		/// the selected areas are recomputed; the null check covers a call before sSlider exists.
		/// </summary>
		private void cbFUSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbFUSelection.SelectedIndex == 0)
				HairsSector.HairsPerFU = 1.5;
			else if (cbFUSelection.SelectedIndex == 1)
				HairsSector.HairsPerFU = 2;
			else if (cbFUSelection.SelectedIndex == 2)
				HairsSector.HairsPerFU = 2.2;
			else if (cbFUSelection.SelectedIndex == 3)
				HairsSector.HairsPerFU = 2.5;

			if (sSlider != null)
				sSlider.Value -= 1;
		}
		/// <summary>
		/// Takes the color of the panel's second gradient stop with alpha forced to 255 and applies
		/// it to all hair. Errors, such as a background that is not a linear gradient, are ignored,
		/// and the null-conditional call skips the change until the manager exists.
		/// </summary>
		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				
					try
					{
						LinearGradientBrush b = PickerPanel.Background as LinearGradientBrush;
						System.Windows.Media.Color c = System.Windows.Media.Color.FromArgb(255, b.GradientStops[1].Color.R, b.GradientStops[1].Color.G, b.GradientStops[1].Color.B);
						HairAreaManager.hmanager?.ChangeHairColor(c);

              }
				
					catch (Exception ee)
					{
					}
				

			}
		}
        private void PickerPanel_MouseLeave(object sender, MouseEventArgs e)
        {
			Mouse.OverrideCursor = Cursors.Arrow;
		}

        private void PickerPanel_MouseEnter(object sender, MouseEventArgs e)
        {
			Mouse.OverrideCursor = Cursors.Cross;
		}

        private void tbPatientName_GotFocus(object sender, RoutedEventArgs e)
        {
			tbPatientName.SelectAll();
		}

        private void tbBaldness_GotFocus(object sender, RoutedEventArgs e)
        {
			tbBaldness.SelectAll();
		}

        private void tbPatientName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
			tbPatientName.SelectAll();
		}

        private void tbBaldness_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
			tbBaldness.SelectAll();
		}

        /// <summary>
        /// Together with lock_unchecked, turns zmBrdr's temporary disable on and off.
        /// </summary>
        private void lock_checked(object sender, EventArgs e)
        {
			zmBrdr.disableTemporarily = true;
		}

        private void lock_unchecked(object sender, EventArgs e)
        {
			zmBrdr.disableTemporarily = false;
		}
	}
}
