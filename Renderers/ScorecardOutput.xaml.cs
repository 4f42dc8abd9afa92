/*
 * Hosts one tabbed document window per scorecard and turns the active scorecard into printed
 * pages, an image file, clipboard contents or PowerPoint slides. AddScorecard builds each tab and
 * tags it with a ReportNamePair, and DisplayScores uses that tag to find a tab by project set.
 * Every output path starts from the selected or active document window, with the first window as
 * fallback. From that window it gets the ScoreStrip list, renders each strip to a GDI bitmap with
 * RenderAsBitmap and stacks the bitmaps under a heading from DrawHeading. WPF output converts GDI
 * bitmaps through an HBITMAP handle that is then deleted with the imported gdi32 DeleteObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ActiproSoftware.Windows.Controls.Docking;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Win32;

using GdiColor  = System.Drawing.Color;
using GdiBitmap = System.Drawing.Bitmap;
using GdiRectangle = System.Drawing.Rectangle;
using GdiGraphics = System.Drawing.Graphics;
using GdiPen = System.Drawing.Pen;
using GdiSolidBrush = System.Drawing.SolidBrush;
using GdiFont = System.Drawing.Font;

namespace Renderers
{
    /// <summary>
    /// Interaction logic for ScorecardOutput.xaml
    /// </summary>
    public partial class ScorecardOutput : UserControl, SPAInternal.IOutputHost
    {
        /// <summary>
        /// Stored in each document window's Tag so a tab can be traced back to the task information
        /// and report output it displays.
        /// </summary>
        public class ReportNamePair
        {
            public SPACommon.Objects.ExtractedTaskInformation TaskInformation { get; set; }
            public SPACommon.Objects.ReportOutput ReportOutputItem { get; set; }
        }

        /// <summary>
        /// WPF device-independent units: 96 per inch, used to size printed pages in inches.
        /// </summary>
        private const int pixelsPerInch = 96;

        /// <summary>
        /// GetHbitmap allocates a GDI handle that garbage collection does not free, so each one is
        /// released here after conversion to a BitmapSource.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Raised again, with this control as sender, whenever any hosted scorecard panel reports a
        /// filter link click.
        /// </summary>
        public EventHandler<SPACommon.Objects.RendererEventArgs> FilterLinkClicked;

        private SPACommon.Objects.ReportOutput tempOutput;

        public ScorecardOutput()
        {
            InitializeComponent();
            // Each instance gets a unique Uid string.
            this.Uid = System.Guid.NewGuid().ToString();
        }

        public void AddScorecard(SPACommon.Objects.ReportOutput reportOutput, SPACommon.Objects.ExtractedTaskInformation key)
        {
            SPAInternal.Globals.Log.WriteLogLine(SPAInternal.LogType.Info, "AddScorecard: " + key);
            ScorecardUserControl scorecardControl = new ScorecardUserControl();
            // The panel renders before the window exists; its filter clicks are routed through
            // FilterClicked.
            scorecardControl.ScorecardPanel.RenderScorecard(reportOutput, key);
            scorecardControl.ScorecardPanel.FilterLinkClicked += FilterClicked;
            string title = key.ProjectSet;
            // The tab title is the project set plus a marker when a prefilter was applied, e.g.
            // "Set A (pre-filtered)".
            title += (key.PrefilterApplied ? " (pre-filtered)" : "");
            // Passing dockSite to the DocumentWindow constructor registers the new tab with the
            // dock site.
            DocumentWindow window = new DocumentWindow(this.dockSite);
            window.Title = title;
            ReportNamePair pair = new ReportNamePair() { TaskInformation = key, ReportOutputItem = reportOutput };
            window.Tag = pair;
            window.Content = scorecardControl;
            this.tempOutput = reportOutput;
        }

        public void FilterClicked(object sender, SPACommon.Objects.RendererEventArgs e)
        {
            if (FilterLinkClicked != null)
            {
                FilterLinkClicked(this, e);
            }
        }

        public void DisplayScores(string tabTitle)
        {
            foreach (DocumentWindow window in this.tabbedMDIContainer.DockSite.DocumentWindows)
            {
                ReportNamePair pair = window.Tag as ReportNamePair;
                // Matching uses ProjectSet, not the window title, so pre-filtered tabs whose
                // titles carry the suffix still match.
                if (pair != null && pair.TaskInformation.ProjectSet == tabTitle)
                {
                    window.Activate(true);
                }
            }
        }
        #region "printing"
        public bool CanPrint
        {
            get
            {
                return true;
            }
        }
        public void Print()
        {
            // Uses the active window, or the first document window when none is active.
            DockingWindow window = this.dockSite.ActiveWindow;
            if (window == null)
                window = this.dockSite.DocumentWindows [0];
            if (window != null)
            {
                UserControl container = window.Content as UserControl;
                PrintDialog printDialog = new PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    // 35 strips per page; with 80 strips, ProducePagedBitmap makes 80/35 = 2 full
                    // pages plus 1 for the remaining 10, giving 3 pages.
                    int stripsPerPage = 35;
                    List<GdiBitmap> images = ProducePagedBitmap(stripsPerPage);

                    //Create fixed document
                    FixedDocument document = new FixedDocument();
                    // Letter size at 96 units per inch: 8.5 × 96 = 816 wide and 11 × 96 = 1056
                    // tall.
                    document.DocumentPaginator.PageSize = new Size(pixelsPerInch * 8.5, pixelsPerInch * 11);
                    foreach (GdiBitmap picture in images)
                    {
                        IntPtr hBitmap = picture.GetHbitmap();
                        // The GDI bitmap becomes a WPF BitmapSource so it can be shown in an Image
                        // on a FixedPage.
                        System.Windows.Media.Imaging.BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                        DeleteObject(hBitmap);
                        PageContent pageContent = new PageContent();
                        // Arguments are height then width, so this is an 11 by 8.5 inch portrait
                        // page.
                        FixedPage page = CreateFixedPage(11, 8.5);
                        Image image = new Image();
                        image.Source = bitmapSource;
                        // Sizing the Image to the bitmap's own size keeps it from being scaled to
                        // the page.
                        image.Height = bitmapSource.Height;
                        image.Width = bitmapSource.Width;
                        page.Children.Add(image);

                        ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
                        document.Pages.Add(pageContent);
                    }
                    //Send content to the printer
                    printDialog.PrintDocument(document.DocumentPaginator, "Belrovel Project Analyzer Scorecard");
                }

            }
        }

        private FixedPage CreateFixedPage(double heightInInches, double widthInInches)
        {
            FixedPage page = new FixedPage();
            page.Background = Brushes.White;
            // A 48-unit margin is half an inch; with the 816-wide page that leaves 720, matching
            // the width ProducePagedBitmap renders.
            page.Margin = new Thickness(48);
            page.Width = pixelsPerInch * widthInInches;
            page.Height = pixelsPerInch * heightInInches;
            return page;
        }
        #endregion

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // Renders the current scorecard as one tall image, then converts it for the WPF
            // encoders below.
            GdiBitmap 
            finalBitmap = ProduceFinalBitmap();
            if (finalBitmap != null)
            {
                IntPtr hBitmap = finalBitmap.GetHbitmap();
                System.Windows.Media.Imaging.BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.AddExtension = true;
                dialog.Filter = "Jpeg Files (*.jpg; *.jpeg)|*.jpg;*.jpeg" +
                    "|GIF Files (*.gif)|*.gif|PNG Files (*.png)|*.png|Bitmap Files (*.bmp)|*.bmp";
                bool? result = dialog.ShowDialog();
                if (result.HasValue && result.Value == true)
                {
                    // Lowercasing the extension lets names such as ".PNG" or ".JPG" match the
                    // cases.
                    string extension = Path.GetExtension(dialog.FileName).ToLower();

                    // OpenFile creates or truncates the chosen file before the extension is
                    // checked.
                    Stream stream = dialog.OpenFile();
                    switch (extension)
                    {
                        case ".bmp":
                            BmpBitmapEncoder bmpEncoder = new BmpBitmapEncoder();
                            bmpEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource));
                            bmpEncoder.Save(stream);
                            break;
                        case ".jpg":
                        case ".jpeg":
                            JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
                            jpgEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource));
                            jpgEncoder.Save(stream);
                            break;
                        case ".gif":
                            GifBitmapEncoder gifEncoder = new GifBitmapEncoder();
                            gifEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource));
                            gifEncoder.Save(stream);
                            break;
                        case ".png":
                            PngBitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource));
                            encoder.Save(stream);
                            break;
                        default:
                            // For an unsupported extension, the file just created by OpenFile is
                            // closed and deleted before the message appears.
                            stream.Close();
                            File.Delete(dialog.FileName);
                            System.Windows.MessageBox.Show("Unable to save the scorecard image as " + extension + ". Please choose a JPEG, GIF, PNG or bitmap file.");
                            return;
                    }

                    stream.Close();
                    stream.Dispose();
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Unable to render final scorecard image");
            }
        }

        private void buttonCopy_Click(object sender, RoutedEventArgs e)
        {
            GdiBitmap finalBitmap = ProduceFinalBitmap();
            if (finalBitmap != null)
            {
                try
                {
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    // Places a one-space placeholder on the clipboard, retrying up to 10 times 100
                    // ms apart; false means it is not kept after the application exits. The
                    // clipboard is then cleared, and the code waits 2 seconds before setting the
                    // image.
                    System.Windows.Forms.Clipboard.SetDataObject(" ", false, 10, 100);
                    System.Windows.Forms.Clipboard.Clear();
                    System.Threading.Thread.Sleep(2000);    
                    System.Windows.Forms.Clipboard.SetImage(finalBitmap);
                }
                catch
                {
                    System.Windows.MessageBox.Show("Unable to copy to the clipboard.  Please try again.");
                }
                finally
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Unable to render final scorecard image");
            }

        }

        private List<GdiBitmap> ProducePagedBitmap(int stripsPerPage)
        {
            DocumentWindow window = null;
            List<GdiBitmap> pagesList = new List<GdiBitmap>();
            // Takes the selected document, or the first document when none is selected.
            foreach (DocumentWindow win in this.tabbedMDIContainer.DockSite.Documents)
            {
                if (win.IsSelected)
                {
                    window = win;
                    break;
                }
            }

            if (window == null)
                window = this.tabbedMDIContainer.DockSite.Documents[0] as DocumentWindow;

            ScorecardUserControl userControl = window.Content as ScorecardUserControl;
            if (userControl.ScorecardPanel != null)
            {
                // 720 pixels is the 7.5-inch printable width at 96 per inch (8.5 inches minus two
                // half-inch margins).
                int width = 720;

                int totalStrips = userControl.ScorecardPanel.ScoreStrips.Count;
                int currentStrip = 0;
                // Ceiling division: the page count rises by one when strips remain beyond the last
                // full page.
                int pagecount = totalStrips / stripsPerPage;
                if (totalStrips % stripsPerPage > 0)
                    pagecount++;
                for (int pages = 0; pages < pagecount; pages++)
                {
                    int height = 0;
                    int pagebreakPosition = 0;
                    int stripsOnPage = 0;

                    // Every page repeats the heading, with the tab title and current time.
                    GdiBitmap headerStrip = DrawHeading(width, window.Title);
                    pagebreakPosition += headerStrip.Height;
                    
                    GdiBitmap firstStripBitmap = userControl.ScorecardPanel.ScoreStrips[0].RenderAsBitmap(width, 0, 0);

                    // Each page is sized for a full page of strips using the first strip's height,
                    // so the last page may end in blank space. For example, 30-pixel strips give
                    // 30 × 35 + 48 = 1098 pixels.
                    height = firstStripBitmap.Height * stripsPerPage;
                    height += headerStrip.Height;
                    GdiBitmap bmp = new GdiBitmap(width, height);
                    GdiGraphics gfx = GdiGraphics.FromImage(bmp);
                    pagesList.Add(bmp);
                    //Draw Heading
                    gfx.DrawImage(headerStrip, 0, 0, width, headerStrip.Height);
                    // currentStrip carries over between pages, so each strip is drawn exactly
                    // once, continuing where the previous page stopped.
                    while (stripsOnPage < stripsPerPage && currentStrip < totalStrips)
                    {

                        ScoreStrip strip = userControl.ScorecardPanel.ScoreStrips[currentStrip];
                        GdiBitmap score = strip.RenderAsBitmap(width, 0, 0);


                        gfx.DrawImage(score, 0, pagebreakPosition, width, score.Height);
                        pagebreakPosition += score.Height;
                        currentStrip++;
                        stripsOnPage++;
                    }
                }
            }
            return pagesList;
        }

        /// <summary>
        /// Takes the screenshot of the current Scorecard displayed on screen
        /// </summary>
        /// <returns></returns>
        private GdiBitmap ProduceFinalBitmap()
        {
            DocumentWindow window = null;
            GdiBitmap bmp = null;
            foreach (DocumentWindow win in this.tabbedMDIContainer.DockSite.Documents)
            {
                if (win.IsSelected)
                {
                    window = win;
                    break;
                }
            }

            if (window == null)
                window = this.tabbedMDIContainer.DockSite.Documents[0] as DocumentWindow;

            // Only ScorecardPanel is checked; when it is null, the method returns null and callers
            // show a render error.
            ScorecardUserControl userControl = window.Content as ScorecardUserControl;
            if (userControl.ScorecardPanel != null)
            {
                int width = 700;
                int height = 0;
                int client_height = 0;

                GdiBitmap headerStrip = DrawHeading(width, window.Title);
                client_height += headerStrip.Height;


                //Determine Actual Dimensions of the Score Strip
                GdiBitmap firstStripBitmap = userControl.ScorecardPanel.ScoreStrips[0].RenderAsBitmap(width, 0, 0);

                height = firstStripBitmap.Height * userControl.ScorecardPanel.ScoreStrips.Count;
                height += headerStrip.Height;
                bmp = new GdiBitmap(width, height);
                GdiGraphics gfx = GdiGraphics.FromImage(bmp);

                gfx.DrawImage(headerStrip, 0, 0, width, headerStrip.Height);

                foreach (ScoreStrip strip in userControl.ScorecardPanel.ScoreStrips)
                {
                    GdiBitmap score = strip.RenderAsBitmap(width, 0, 0);

                    // client_height starts below the heading and grows by each strip's height,
                    // stacking strips top to bottom.
                    gfx.DrawImage(score, 0, client_height, width, score.Height);
                    client_height += score.Height;
                }
            }
            return bmp;
        }

        /// <summary>
        /// Constructs the Title Strip
        /// </summary>
        /// <param name="width"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        private GdiBitmap DrawHeading(int width, string title)
        {
            GdiFont fnt = new GdiFont("Arial", 10);
            // A fixed 48-pixel strip holds two text rows and the bottom rule.
            int strip_height = 48;

            GdiBitmap header_strip = new GdiBitmap(width, strip_height,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GdiRectangle strip_rect = new GdiRectangle(0, 0, width, strip_height);
            GdiGraphics strip_gfx = GdiGraphics.FromImage(header_strip);
            strip_gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            GdiSolidBrush fgbrush = new GdiSolidBrush(GdiColor.Black);
            // The height of the formatted time string sets the spacing between the first and
            // second text rows.
            System.Drawing.SizeF sz = strip_gfx.MeasureString(DateTime.Now.ToString("g"), fnt);

            float txt_height = sz.Height;
            float left_column_pos = 5;
            float top_row_pos = 5;
            System.Drawing.StringFormat strfmt = new System.Drawing.StringFormat();
            // Far alignment right-aligns the timestamp so it ends 5 pixels from the right edge.
            strfmt.Alignment = System.Drawing.StringAlignment.Far;
            strip_gfx.FillRectangle(System.Drawing.Brushes.White, strip_rect);
            strip_gfx.DrawString("Project Analyzer Scorecard", fnt, fgbrush, left_column_pos, top_row_pos);
            strip_gfx.DrawString(DateTime.Now.ToString("g"), fnt, fgbrush, header_strip.Width - 5f, top_row_pos, strfmt);

            // The second row, holding the tab title, starts 2 pixels below the first row's text
            // height.
            top_row_pos += txt_height + 2;
            strip_gfx.DrawString(title, fnt, fgbrush, left_column_pos, top_row_pos);
            GdiPen outline = new GdiPen(fgbrush);
            //Bottom Line
            strip_gfx.DrawLine(outline, 0, strip_height - 3, width, strip_height - 3);
            outline.Dispose();
            strfmt.Dispose();
            fgbrush.Dispose();
            strip_gfx.Dispose();
            fnt.Dispose();

            return header_strip;
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.AddExtension = true;
            // No overwrite prompt, because an existing file is opened and slides are appended to
            // it rather than replaced.
            dialog.OverwritePrompt = false;
            
            dialog.Filter = "PowerPoint Files (*.ppt)|*.ppt";
            bool? result = dialog.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                String fileName = dialog.FileName;

                try
                {
                    _Application pptApp = SPAInternal.OfficeUtils.GetPowerPointInstance();
                    pptApp.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                    // PowerPoint is made visible but minimized during export and restored to
                    // normal once slides are added.
                    pptApp.WindowState = Microsoft.Office.Interop.PowerPoint.PpWindowState.ppWindowMinimized;
                    Presentations pptPres = pptApp.Presentations;

                    Presentation objPres;
                    if (File.Exists(fileName))
                    {
                        // Opens the existing presentation as editable (not read-only), under its
                        // own name (not untitled), with a window.
                        objPres = pptPres.Open(fileName,
                            Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, 
                            Microsoft.Office.Core.MsoTriState.msoTrue);
                    }
                    else
                    {
                        objPres = pptPres.Add(Microsoft.Office.Core.MsoTriState.msoTrue);
                    }

                    DockingWindow window = this.dockSite.ActiveWindow;
                    if (window == null)
                        window = this.dockSite.DocumentWindows [0];
                    if (window != null)
                    {
                        ScorecardUserControl container = window.Content as ScorecardUserControl;
                        if (ExportPowerPoint(objPres, fileName, window.Title, container.ScorecardPanel.ScoreStrips))
                        {
                            // Saves only when ExportPowerPoint reports success; on failure, it has
                            // already shown its own message.
                            objPres.SaveAs(fileName,
                                Microsoft.Office.Interop.PowerPoint.PpSaveAsFileType.ppSaveAsDefault, Microsoft.Office.Core.MsoTriState.msoFalse);
                        }
                        pptApp.WindowState = Microsoft.Office.Interop.PowerPoint.PpWindowState.ppWindowNormal;
                    }
                }
                catch (COMException exc)
                {
                    System.Windows.MessageBox.Show("Unable to launch PowerPoint.");
                    Globals.Log.WriteLogLine(SPAInternal.LogType.Verbose, exc.Message);
                    Globals.Log.WriteLogLine(SPAInternal.LogType.Verbose, exc.StackTrace);
                }
                finally
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Export the current view to the specified PowerPoint instance
        /// </summary>
        /// <param name="objPres"></param>
        /// <param name="fileName"></param>
        /// <param name="scoreStrips"></param>
        public bool ExportPowerPoint(Presentation objPres, String fileName, String displayName, List<ScoreStrip> scoreStrips)
        {
            try
            {
                // Slides are added after any existing ones, so exporting to an existing file
                // appends.
                int slideIndex = objPres.Slides.Count + 1;

                Slide slide = objPres.Slides.Add(slideIndex++,
                    PpSlideLayout.ppLayoutBlank);
                // The title rectangle spans 10 to 710 horizontally, matching the 700-pixel strip
                // width, and holds the display name and the time on two lines.
                Shape tboxTitle = slide.Shapes.AddShape(Microsoft.Office.Core.MsoAutoShapeType.msoShapeRectangle, 10, 3, 700, 38);
                tboxTitle.TextFrame.TextRange.Text = String.Format("{0}\r\n{1:g}", displayName, DateTime.Now);
                GdiColor c = GdiColor.White;
                int iColor = 0;
                // PowerPoint RGB values pack red in the low byte and blue in the high byte; white
                // gives 0xFFFFFF, and 0 below is black text.
                iColor = c.R | c.G << 8 | c.B << 16;
                slide.Background.Fill.BackColor.RGB = iColor;
                slide.Background.Fill.ForeColor.RGB = iColor;
                tboxTitle.TextFrame.TextRange.Font.Color.RGB = 0;
                tboxTitle.Fill.ForeColor.RGB = iColor;
                tboxTitle.Fill.BackColor.RGB = iColor;

                // sliceHeight counts strips on the current slide. It starts at 1 on the first
                // slide, so that slide holds 18 strips (1 through 18), while later slides restart
                // at 0 and hold 19.
                int sliceHeight = 1;
                int slicesPerSlide = 1;
                int slicePadding = 20;
                foreach (ScoreStrip strip in scoreStrips)
                {
                    GdiBitmap score = strip.RenderAsBitmap(700, 0, 0);

                    IntPtr hBitmap = score.GetHbitmap();
                    BitmapSource bmpSrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                        IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    DeleteObject(hBitmap);

                    // Each strip reaches the slide through the system clipboard, replacing
                    // whatever the clipboard held.
                    System.Windows.Clipboard.SetImage(bmpSrc);
                    // When 19 slots are used, a blank slide is added and both counters reset.
                    if (sliceHeight >= 19)
                    {
                        slide = objPres.Slides.Add(slideIndex++,
                            PpSlideLayout.ppLayoutBlank);

                        sliceHeight = 0;
                        slicesPerSlide = 1;
                    }

                    if (sliceHeight < 19)
                    {
                        Microsoft.Office.Interop.PowerPoint.ShapeRange slice = slide.Shapes.Paste();
                        // max_vertical is the target offset for this strip: its slot index times
                        // the strip height.
                        float max_vertical = sliceHeight * score.Height;
                        //Shift to the top border of the first scorecard strip
                        if (slice.Top > max_vertical)
                        {
                            // A paste placed below the target is moved up so its top lands at
                            // slicePadding + max_vertical. For example, Top 200 with 30-pixel
                            // strips in slot 3 gives a shift of -(200 - 20 - 90) = -90, ending at
                            // 110.
                            float shift_up = ((slice.Top - slicePadding - max_vertical) * -1);
                            slice.IncrementTop(shift_up);
                        }
                        else if (slice.Top < max_vertical)
                        {
                            // A paste placed above the target is pushed down by slicesPerSlide
                            // strip heights plus the padding, and that multiplier grows with each
                            // such push.
                            slice.IncrementTop(score.Height * slicesPerSlide + slicePadding);
                            slicesPerSlide++;
                        }
                        sliceHeight++;
                    }
                    // Each strip bitmap is disposed once pasted, keeping GDI memory flat across
                    // long scorecards.
                    score.Dispose();
                }
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error exporting to PowerPoint: " + ex.Message);
                Globals.Log.WriteLogLine(SPAInternal.LogType.Verbose, ex.Message);
                Globals.Log.WriteLogLine(SPAInternal.LogType.Verbose, ex.StackTrace);
                return false;
            }
        }
    }
}
