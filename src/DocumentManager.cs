/*
 * Builds a patient report as a PDF from a template and saves it to disk or sends it to a printer.
 * The constructor prepares the folder Desktop\PatientsData\<name>\HairStudio <long date>, opens
 * ReportTemplate.pdf for page import and turns Bounds.txt into one printable rectangle per
 * template page. Inputs lays out the name, date, baldness grade, before and after photos, graft
 * map and per-region graft counts as DocumentParameter items on page 0. FinaliseDocument copies
 * the template pages into a new document and lets each item draw itself. SavePdf and PrintFile
 * call FinaliseDocument, so the expected order is constructor, Inputs, then save or print; without
 * Inputs the report holds only the template pages.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace WpfHairStudio
{
    public class DocumentManager : IDisposable
    {
        /// <summary>
        /// Output document; FinaliseDocument replaces it on every save, and SavePdf closes it after
        /// writing.
        /// </summary>
        PdfDocument Pdf;
        public string PatientsDirectory;
        public string PatientsDirectoryHairStudio;

        //Different for different report
        List<Rect> pagesAreaToPrintOn;
        /// <summary>
        /// Opened in Import mode, which PDFsharp requires for pages that are added to another
        /// document; the code here only copies its pages.
        /// </summary>
        public PdfDocument TemplatePdf;

        /// <summary>
        /// One list per layout batch; each Inputs call replaces it with a single new list, so only
        /// the latest call's items are drawn.
        /// </summary>
        List<List<DocumentParameter>> OrderedListParameters;
        /// <summary>
        /// Root of all patient folders, created when absent; the patient name is appended as it is
        /// and becomes a folder name.
        /// </summary>
        public static string PatientFolder =
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\PatientsData\\";


        public static string fontFace = "Times New Roman";
        /// <summary>
        /// Base point size for image captions and region rows; Inputs also derives spacing from it,
        /// e.g. 2.6 * 8 + 4 = 24.8 points between region rows.
        /// </summary>
        public static double fontSize = 8;

        /// <summary>
        /// The PDFsharp package is its Core build, which finds Times New Roman and Arial in the
        /// Windows fonts folder only when told to.
        /// </summary>
        static DocumentManager()
        {
            PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }


        public DocumentManager(string PatientsName)
        {
            // The template and Bounds.txt are found relative to the current directory, so the
            // working directory must contain the ReportTemplate folder.
            string path = Directory.GetCurrentDirectory() + "\\ReportTemplate\\ReportTemplate.pdf";
            if (!Directory.Exists(PatientFolder))
            {
                Directory.CreateDirectory(PatientFolder);
            }



            PatientsDirectory = PatientFolder + PatientsName;
            if (!Directory.Exists(PatientsDirectory))
                Directory.CreateDirectory(PatientsDirectory);


            // One subfolder per calendar day, which a later run on the same day reuses;
            // ToLongDateString follows the current culture, so the folder name depends on regional
            // settings.
            PatientsDirectoryHairStudio = PatientsDirectory + "\\HairStudio " + DateTime.Now.ToLongDateString();
            if (!Directory.Exists(PatientsDirectoryHairStudio))
                Directory.CreateDirectory(PatientsDirectoryHairStudio);


            TemplatePdf = PdfReader.Open(path, PdfDocumentOpenMode.Import);

            // A missing Bounds.txt throws here, outside the try below; a missing template throws
            // earlier, at PdfReader.Open.
            var bounds = File.ReadAllLines(Directory.GetCurrentDirectory() + "\\ReportTemplate\\Bounds.txt");

            try
            {
                // The first line of Bounds.txt is skipped. Each later line i gives the area of
                // template page i-1 as four comma-separated percentages: left, top, width, height.
                // For example "10,5,80,90" on a 595 x 842 point page gives a rectangle at (59.5,
                // 42.1) of size 476 x 757.8.
                pagesAreaToPrintOn = new List<Rect>();

                for (int i = 1; i < bounds.Length; i++)
                {
                    var splits = bounds[i].Split(',');
                    double[] splitdata = new double[4];

                    // Fewer than four values leave the rest at zero; more than four overrun the
                    // array and trigger the fallback below.
                    for (int j = 0; j < splits.Length; j++)
                    {

                        splitdata[j] = double.Parse(splits[j].Trim());
                    }

                    var p = TemplatePdf.Pages[i - 1];
                    pagesAreaToPrintOn.Add(new Rect(splitdata[0] * p.Width / 100.0,
                                               splitdata[1] * p.Height / 100.0,
                                               splitdata[2] * p.Width / 100.0,
                                               splitdata[3] * p.Height / 100.0));
                }
            }
            catch (Exception ex)
            {
                // Any error, such as a non-numeric value or more lines than template pages,
                // discards the partial list and uses each whole page as its printable area.
                MessageBox.Show("Check bounds.txt file for appropriate pdf generation");

                pagesAreaToPrintOn = new List<Rect>();

                for (int i = 0; i < TemplatePdf.Pages.Count; i++)
                {
                    var p = TemplatePdf.Pages[i];

                    pagesAreaToPrintOn.Add(new Rect(0, 0,
                                              p.Width,
                                              p.Height));
                }
            }

        }

        /// <summary>
        /// Rebuilds the output document first, so each save reflects the current parameters. Close
        /// and Dispose still run when Save fails; the confirmation and the open attempt do not, and
        /// false is returned.
        /// </summary>
        public bool SavePdf(string path)
        {
            FinaliseDocument();
            bool saved = false;
            try
            {

                Pdf.Save(path);
                saved = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
            Pdf.Close();
            Pdf.Dispose();
            if (!saved)
                return false;

            MessageBox.Show("Report saved at path " + path, "Report Saved", MessageBoxButton.OK,
                            MessageBoxImage.Information);


            Process.Start(path);
            return true;
        }

        /// <summary>
        /// Saves to "&lt;folder&gt;\&lt;name&gt;.pdf", then sends the raw PDF bytes as a spooler
        /// job. The file is saved and opened even when printing is cancelled or the printer check
        /// fails; nothing is printed when the save fails.
        /// </summary>
        public void PrintFile(string PatientDirectory, string printReportName)
        {
            string reportPath = PatientDirectory + "\\" + printReportName + ".pdf";

            if (!this.SavePdf(reportPath))
                return;


            // The bytes sent to the printer are read back from the saved file, so they are exactly
            // what was written to disk.
            var data = File.ReadAllBytes(reportPath);

            // create the print dialog box
            PrintDialog pd = new PrintDialog();

            //show the dialog box and wait for user to make a selection
            if (pd.ShowDialog() == true)
            {
                // retrieve the print queue and any necessary info
                PrintQueue queue = pd.PrintQueue;

                // The queue checks run in turn, and the first one that fails ends the method with
                // a message; the file is already saved by then.
                if (queue.HasPaperProblem)
                {
                    MessageBox.Show("Please check there are enough pages in printer");
                    return;
                }

                if (queue.IsInError)
                {
                    MessageBox.Show("Printer is in error state. Please check printer");
                    return;
                }


                if (queue.IsOffline)
                {
                    MessageBox.Show("[Error :] Printing report for " + printReportName + ". Printer is Offline");
                    return;
                }

                if (queue.IsOutOfPaper)
                {

                    MessageBox.Show("Please check there are enough pages in printer");
                    return;
                }

                //assign a printer job to send the file contents
                try
                {

                    // The file's bytes are written to the job stream as they are, with no
                    // conversion in this code.
                    using (PrintSystemJobInfo printJob = queue.AddJob(printReportName))
                    {
                        using (Stream printJobStream = printJob.JobStream)
                        {

                            printJobStream.Write(data, 0, data.Length);
                        }
                    }

                    MessageBox.Show("[Info :] Printing report for " + printReportName);
                }
                catch (Exception e)
                {
                    MessageBox.Show("[Error :] Printing report for " + printReportName + " " + e.Message);

                }
            }

        }


        /// <summary>
        /// Preconditions: each image array holds at most three paths, because it is paired with
        /// sides; FUs has at least as many entries as regions; the constructor has filled
        /// pagesAreaToPrintOn. Every item goes on page 0, placed relative to that page's printable
        /// area.
        /// </summary>
        public void Inputs(string PatientsName, string Baldness, string[] OriginalimagesPath, string[] AfterImagePath, string HairMapPath, ObservableCollection<HairAreaManager.FUInput> regions, int[] FUs, int totalFU)
        {
            OrderedListParameters = new List<List<DocumentParameter>>();



            List<DocumentParameter> parameters = new List<DocumentParameter>();
            string[] sides = { "Side", "Top", "Back" };

            int pg = 0;
            // Photo cell size is the area width / 3.3 by height / 4, e.g. a 476 x 757.8 area gives
            // about 144.2 x 189.5.
            Size eachImageSize = new Size(pagesAreaToPrintOn[pg].Width / 3.3, pagesAreaToPrintOn[pg].Height / 4);
            Point p = new Point(pagesAreaToPrintOn[pg].X, pagesAreaToPrintOn[pg].Y);


            DocumentParameter paramPatientName = new DocumentParameter(pg, "Patient Name :", fontFace, 14, false);
            DocumentParameter paramBaldness = new DocumentParameter(pg, "Baldness :", fontFace, 11, false);
            DocumentParameter paramDateTime = new DocumentParameter(pg, "DateTime", fontFace, 9, false);


            paramPatientName.DefaultValue = PatientsName;
            paramPatientName.Value = paramPatientName.DefaultValue;
            // The name starts 20% across the area on its top edge, e.g. 59.5 + 0.2 * 476 = 154.7;
            // the date then starts 2.2/3 across (about 408.6), and the grade sits 40 points below
            // the date and 30 points further left.
            paramPatientName.UpdateRectangle(new Rect(new Point(p.X + 0.2 * pagesAreaToPrintOn[pg].Width, p.Y), eachImageSize), pg);

            p.X = p.X + 2.2 * pagesAreaToPrintOn[pg].Width / 3;
            parameters.Add(paramPatientName);

            paramDateTime.DefaultValue = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString();
            paramDateTime.Value = paramDateTime.DefaultValue;
            paramDateTime.UpdateRectangle(new Rect(p, eachImageSize), pg);

            p.Y += 40;
            p.X -= 30;
            parameters.Add(paramDateTime);

            paramBaldness.DefaultValue = "Grade of Baldness: " + Baldness;
            paramBaldness.Value = paramBaldness.DefaultValue;
            paramBaldness.UpdateRectangle(new Rect(p, eachImageSize), pg);
            parameters.Add(paramBaldness);


            // Photos start 40 points below the vertical middle of the area; each next photo moves
            // one cell width plus 30 points to the right.
            p = new Point(pagesAreaToPrintOn[pg].X, pagesAreaToPrintOn[pg].Y + pagesAreaToPrintOn[pg].Height / 2 + 40);

            for (int i = 0; i < OriginalimagesPath.Length; i++)
            {
                DocumentParameter paramOriginalSide = new DocumentParameter(pg, "Original " + sides[i], fontFace, fontSize, true);
                paramOriginalSide.DefaultValue = OriginalimagesPath[i];
                paramOriginalSide.Value = OriginalimagesPath[i];
                paramOriginalSide.UpdateRectangle(new Rect(p, eachImageSize), pg);

                p.X += eachImageSize.Width + 30;
                parameters.Add(paramOriginalSide);
            }

            // The After row sits one cell height plus 10 points below the Original row.
            p = new Point(
                pagesAreaToPrintOn[pg].X,
                pagesAreaToPrintOn[pg].Y + pagesAreaToPrintOn[pg].Height / 2 + eachImageSize.Height + 40 + 10);


            for (int i = 0; i < AfterImagePath.Length; i++)
            {
                DocumentParameter paramAfterSide = new DocumentParameter(pg, "After " + sides[i], fontFace, fontSize, true);
                paramAfterSide.DefaultValue = AfterImagePath[i];
                paramAfterSide.Value = AfterImagePath[i];
                paramAfterSide.UpdateRectangle(new Rect(p, eachImageSize), pg);


                p.X += eachImageSize.Width + 30;
                parameters.Add(paramAfterSide);
            }

            // The graft map sits in the right half, 60 points past the middle and 50 points below
            // the top, sized width / 2.8 by height / 3.2.
            p = new Point(pagesAreaToPrintOn[pg].X + pagesAreaToPrintOn[pg].Width / 2 + 60, pagesAreaToPrintOn[pg].Y + 50);
            DocumentParameter paramHairMap = new DocumentParameter(pg, "Grafts Map", fontFace, fontSize, true);
            paramHairMap.DefaultValue = HairMapPath;
            paramHairMap.Value = HairMapPath;
            paramHairMap.UpdateRectangle(new Rect(p, new Size(pagesAreaToPrintOn[pg].Width / 2.8, pagesAreaToPrintOn[pg].Height / 3.2)), pg);

            parameters.Add(paramHairMap);

            // Region rows start 70 points in from the left and 40 + 2.6 * fontSize points down;
            // each row takes 2.6 * fontSize + 4 points.
            p = new Point(pagesAreaToPrintOn[pg].X + 70, pagesAreaToPrintOn[pg].Y + 40 + 2.6 * fontSize);

            for (int i = 0; i < regions.Count; i++)
            {
                DocumentParameter paramHairData = new DocumentParameter(pg, regions[i].Area, fontFace, 12, false);
                string reg = regions[i].Area;
                // A one-character area name gets a trailing space so the counts line up with
                // two-character names: "A" with 12 grafts becomes " A :        12", and "AB"
                // becomes " AB:        12".
                if (regions[i].Area.Length == 1)
                {
                    reg += " ";
                }
                paramHairData.DefaultValue = " " + reg + ":        " + FUs[i].ToString();
                paramHairData.Value = paramHairData.DefaultValue;

                paramHairData.UpdateRectangle(new Rect(p, new Size(eachImageSize.Width, 2 * fontSize)), pg);
                p.Y += 2.6 * fontSize + 4;

                parameters.Add(paramHairData);
            }

            // Built at fontSize + 4 and then set to fontSize + 3, so with the default size 8 the
            // total is drawn at 11 points in Arial, 30 points from the left, right below the last
            // region row.
            DocumentParameter paramtotal = new DocumentParameter(pg, "Total: ", "Arial", fontSize + 4, false);

            p.X = pagesAreaToPrintOn[pg].X + 30;
            paramtotal.DefaultValue = "Total grafts:      " + totalFU.ToString();
            paramtotal.fontSize = fontSize + 3;

            paramtotal.Value = paramtotal.DefaultValue;
            paramtotal.UpdateRectangle(new Rect(p, new Size(eachImageSize.Width, 2 * fontSize)), pg);
            p.Y += 2 * fontSize;

            parameters.Add(paramtotal);



            OrderedListParameters.Add(parameters);
        }

        /// <summary>
        /// Starts from an empty document on every call, so repeated saves never draw items twice.
        /// Template pages are added in order, then items draw in list order onto the page indexes
        /// they hold, so each index must be below the template's page count.
        /// </summary>
        public void FinaliseDocument()
        {
            if (this.Pdf != null)
            {
                Pdf.Close();
                Pdf.Dispose();

            }

            Pdf = new PdfDocument();

            for (int i = 0; i < this.TemplatePdf.Pages.Count; i++)
            {
                // Adding a page from the import-mode template puts a copy into the new document
                // and leaves the template as it was.
                Pdf.AddPage(TemplatePdf.Pages[i]);
            }
            if (OrderedListParameters != null)
            {
                for (int i = 0; i < OrderedListParameters.Count; i++)
                {
                    for (int j = 0; j < OrderedListParameters[i].Count; j++)
                        OrderedListParameters[i][j].EnterOnPdf(Pdf);
                }
            }
        }

        public void Dispose()
        {
        }
    }




    /// <summary>
    /// One report item, either a text line or an image with a caption, whose settings live in a
    /// ParameterSection under fixed keys. Name, DefaultValue, Value, fontSize and the rectangle
    /// read and write those keys, and EnterOnPdf reads them to draw the item.
    /// </summary>
    public class DocumentParameter
    {
        public ParameterSection Data;
        public string Name
        {
            get { return Data.SectionName; }
            set { Data.SectionName = value; }
        }

        /// <summary>
        /// For image items this is the path that EnterOnPdf tries first, before Value.
        /// </summary>
        public string DefaultValue
        {
            get { return Data.paramsString["Value"].DefaultValue; }
            set { Data.paramsString["Value"].DefaultValue = value; }
        }



        public bool isImage { get; set; }

        public int OnPgNo
        {
            get { return Data.paramsInteger["Page No"].Value; }
        }



        public DocumentParameter(int pdfPageNumber, string ParameterName, string faceName, double fontSize, bool isImage = false)
        {
            this.isImage = isImage;

            // The accessors below look these settings up by the exact keys given here, so a key
            // must be changed in both places.
            Data = new ParameterSection(ParameterName);
            // The rectangle is held as whole numbers. UpdateRectangle truncates fractional points,
            // and values are bounded 0..10000, or 0..100 for the page.
            Data.Add(new AppParameterInt("Page No", pdfPageNumber, 0, 100));
            Data.Add(new AppParameterString("Value", "Enter default value/path", null));
            Data.Add(new AppParameterInt("X", 0, 0, 10000));
            Data.Add(new AppParameterInt("Y", 0, 0, 10000));
            Data.Add(new AppParameterInt("W", 100, 0, 10000));
            Data.Add(new AppParameterInt("H", 20, 0, 10000));

            Data.Add(new AppParameterString("Font Family", faceName, null));
            Data.Add(new AppParameterDouble("Font Size", fontSize, 0, 100, "#.00"));
            Data.Add(new AppParameterString("Help Text", "Empty Please type to fill in", null));
            init();
        }


        /// <summary>
        /// Casting to int drops the fraction, e.g. an X of 154.7 is stored as 154; the page index
        /// given here replaces the one given to the constructor.
        /// </summary>
        public void UpdateRectangle(Rect r, int pgNo)
        {

            Data.paramsInteger["X"].UpdateValue(((int)r.X).ToString(), false);
            Data.paramsInteger["Y"].UpdateValue(((int)r.Y).ToString(), false);

            Data.paramsInteger["W"].UpdateValue(((int)r.Width).ToString(), false);
            Data.paramsInteger["H"].UpdateValue(((int)r.Height).ToString(), false);
            Data.paramsInteger["Page No"].UpdateValue(pgNo.ToString(), false);
        }

        public Rect getRectangle()
        {
            return new Rect(Data.paramsInteger["X"].Value,
            Data.paramsInteger["Y"].Value,
            Data.paramsInteger["W"].Value,
            Data.paramsInteger["H"].Value
                        );
        }



        /// <summary>
        /// An item loaded from XML becomes an image exactly when its DefaultValue names a file that
        /// exists at load time.
        /// </summary>
        public DocumentParameter(XmlNode root)
        {
            Data = new ParameterSection(root);

            if (File.Exists(DefaultValue))
                isImage = true;
            else
                isImage = false;

            init();
        }

        void init()
        {

        }

        public XmlNode GetXml(XmlDocument xmlDocument)
        {
            return Data.ToXML(xmlDocument);
        }

        /// <summary>
        /// An index into the Font Family choices; setting it also copies that choice into the
        /// stored face name, which EnterOnPdf uses.
        /// </summary>
        public int FontFamily
        {
            get { return Data.paramsString["Font Family"].indexNoOfPossibleValues; }
            set
            {
                Data.paramsString["Font Family"].indexNoOfPossibleValues = value;
                Data.paramsString["Font Family"].UpdateValue(Data.paramsString["Font Family"].PossibleValues[value], false);
            }
        }

        /// <summary>
        /// Writes the number directly, bypassing UpdateValue, so no control or dispatcher is
        /// involved.
        /// </summary>
        public double fontSize
        {
            get { return Data.paramsDouble["Font Size"].Value; }
            set { Data.paramsDouble["Font Size"].Value = value; }
        }

        /// <summary>
        /// Goes through UpdateValue with updateControl false, so Application.Current must still be
        /// set.
        /// </summary>
        public string Value
        {
            get { return Data.paramsString["Value"].Value; }
            set { Data.paramsString["Value"].UpdateValue(value, false); }
        }


        /// <summary>
        /// Draws on the page chosen by Page No, which must exist in Pdf. An image falls back from
        /// DefaultValue to Value, with a message when neither file exists; its Name is then drawn
        /// as a caption, centred in a box of the same height placed 10 points below the image. Text
        /// is drawn top-left, 7 points above its stored Y.
        /// </summary>
        public void EnterOnPdf(PdfDocument Pdf)
        {
            string FontFace = Data.paramsString["Font Family"].Value;

            var page = Pdf.Pages[Data.paramsInteger["Page No"].Value];

            XGraphics gfx = XGraphics.FromPdfPage(page);

            if (isImage)
            {
                if (File.Exists(Data.paramsString["Value"].DefaultValue))
                {

                    using (var image = XImage.FromFile(Data.paramsString["Value"].DefaultValue))
                        gfx.DrawImage(image, Data.paramsInteger["X"].Value, Data.paramsInteger["Y"].Value,
                                        Data.paramsInteger["W"].Value, Data.paramsInteger["H"].Value);

                }
                else
                {
                    if (File.Exists(Data.paramsString["Value"].Value))
                    {
                        using (var image = XImage.FromFile(Data.paramsString["Value"].Value))
                            gfx.DrawImage(image, Data.paramsInteger["X"].Value, Data.paramsInteger["Y"].Value,
                                           Data.paramsInteger["W"].Value, Data.paramsInteger["H"].Value);
                    }
                    else
                        MessageBox.Show("Missed out an image printing on pdf for parameter " + Name);
                }

                PdfSharp.Pdf.PdfFontEncoding encoding = PdfSharp.Pdf.PdfFontEncoding.Unicode;
                PdfSharp.Pdf.PdfFontEmbedding embedding = PdfSharp.Pdf.PdfFontEmbedding.TryComputeSubset;
                XPdfFontOptions options = new XPdfFontOptions(encoding, embedding);
                XFont font = new XFont(FontFace, fontSize, XFontStyleEx.Regular, options);


                gfx.DrawString(Data.SectionName, font, XBrushes.Black,
                            new XRect(Data.paramsInteger["X"].Value, Data.paramsInteger["Y"].Value + 10 + Data.paramsInteger["H"].Value,
                                        Data.paramsInteger["W"].Value, Data.paramsInteger["H"].Value),
                                        XStringFormats.TopCenter);


            }
            else
            {
                PdfSharp.Pdf.PdfFontEncoding encoding = PdfSharp.Pdf.PdfFontEncoding.Unicode;
                PdfSharp.Pdf.PdfFontEmbedding embedding = PdfSharp.Pdf.PdfFontEmbedding.TryComputeSubset;
                XPdfFontOptions options = new XPdfFontOptions(encoding, embedding);
                XFont font = new XFont(FontFace, fontSize, XFontStyleEx.Regular, options);

                gfx.DrawString(Data.paramsString["Value"].Value, font, XBrushes.Black,
                            new XRect(Data.paramsInteger["X"].Value, Data.paramsInteger["Y"].Value - 7,
                                          Data.paramsInteger["W"].Value, Data.paramsInteger["H"].Value),
                                          XStringFormats.TopLeft);
            }

            // The graphics object is released after each item so that the next item can open its
            // own on the same page.
            gfx.Dispose();
        }
    }
}
