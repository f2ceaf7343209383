/*
 * Renders WPF elements as raster pages, either as one JPEG file per element or as an A4 PDF built
 * with iTextSharp with one full-page image per element. Each element is laid out at the page size
 * on the supplied dispatcher and given an idle pass to finish pending work. It is then drawn
 * through a VisualBrush into a RenderTargetBitmap at three times that size and JPEG-encoded. The
 * bitmap work runs through the dispatcher because WPF visuals belong to the thread that created
 * them. A separate vector path writes a single element into an XPS package through a
 * FixedDocument.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using PdfImage = iTextSharp.text.Image;

namespace VisualToPdf.Wpf
{
    public class PdfReport
    {
        /// <summary>
        /// Receives a completion percentage from 1 to 100 after each page is added in Export.
        /// </summary>
        public delegate void ProgressChangedCallback(int percent);

        /// <summary>
        /// Pixels per page unit when rasterizing. An A4 page of 595 by 842 points becomes a bitmap
        /// of 1785 by 2526 pixels, which is then scaled back down to fit the page.
        /// </summary>
        private const float UpscaleRatio = 3f;

        /// <summary>
        /// Landscape uses the rotated A4 size, so the element is laid out at 842 by 595 instead of
        /// 595 by 842.
        /// </summary>
        public static List<string> ExportToImages(string filePathPrefix, List<FrameworkElement> elements, PageOrientation pageOrientation, Dispatcher dispatcher)
        {
            var filePaths = new List<string>();
            var documentSize = pageOrientation == PageOrientation.Landscape
                        ? PageSize.A4.Rotate()
                        : PageSize.A4;
            var pageCounter = 1;

            foreach (var element in elements)
            {
                // Only the directory and bare name of the prefix are used. Any extension it has is
                // dropped and replaced by the numbered jpg suffix.
                var originalDir = Path.GetDirectoryName(filePathPrefix);
                var originalName = Path.GetFileNameWithoutExtension(filePathPrefix);
                var originalExt = "jpg";
                // For example, a prefix of out\report.pdf gives out\report_1.jpg, out\report_2.jpg
                // and so on, numbered from 1 in list order.
                var filePath = Path.Combine(originalDir, $"{originalName}_{pageCounter}.{originalExt}");
                filePaths.Add(filePath);
                ExportAsSingleImage(filePath, element, documentSize, dispatcher);
                pageCounter++;
            }
            return filePaths;
        }

        public static void Export(string filePath, List<FrameworkElement> elements, PageOrientation pageOrientation, Dispatcher dispatcher, ProgressChangedCallback progressChangedCallback = null)
        {
            var documentSize = pageOrientation == PageOrientation.Landscape
                         ? PageSize.A4.Rotate()
                         : PageSize.A4;
            // Zero margins let each page image cover the whole page.
            var document = new Document(documentSize, 0, 0, 0, 0);
            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // The writer must be attached before Open so the document content goes to the file
                // stream.
                PdfWriter.GetInstance(document, fileStream);
                document.Open();

                var stepCount = 0;
                var totalSteps = elements.Count;
                foreach (var element in elements)
                {
                    var image = ExportAsSinglePage(element, documentSize, dispatcher);
                    document.NewPage();
                    document.Add(image);

                    stepCount++;
                    // The percentage is rounded away from zero. With three elements the callback
                    // gets 33, 67 and 100. An empty list never reaches this division.
                    var progressPercentage = Convert.ToInt32(Math.Round(stepCount * 100.0 / totalSteps, MidpointRounding.AwayFromZero));
                    if (progressPercentage <= 100 && progressChangedCallback != null)
                    {
                        progressChangedCallback(progressPercentage);
                    }
                }

                // Close finishes the PDF while the file stream is still open. The using block
                // disposes the stream afterwards.
                document.Close();
            }
        }

        public static void ExportAsSingleImage(string filePath, FrameworkElement element, Rectangle documentSize, Dispatcher dispatcher)
        {
            dispatcher.Invoke(() =>
            {
                // The layout pass runs at the page size in points, treated as WPF
                // device-independent units, so the element is sized to one page before rendering.
                element.Measure(new System.Windows.Size(documentSize.Width, documentSize.Height));
                element.Arrange(new Rect(new System.Windows.Size(documentSize.Width, documentSize.Height)));
                element.ApplyTemplate();
                element.UpdateLayout();
            });

            // An empty callback at SystemIdle priority returns only after the dispatcher has
            // processed higher-priority work such as layout and rendering. This keeps the capture
            // from taking a half-updated visual.
            dispatcher.Invoke(DispatcherPriority.SystemIdle, new DispatcherOperationCallback(delegate { return null; }), null);
            var image = GetImage(element, new System.Windows.Size(documentSize.Width * UpscaleRatio, documentSize.Height * UpscaleRatio), dispatcher);
            using (var stream = new MemoryStream())
            {
                // The JPEG bytes are written to memory and rewound, then copied to the file, which
                // is created or overwritten.
                PdfReport.SaveAsJpeg(image, stream, dispatcher);
                stream.Seek(0, SeekOrigin.Begin);

                using (FileStream f = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    stream.CopyTo(f);
                }
            }
        }

        /// <summary>
        /// Follows the same layout, idle wait and upscaled capture as ExportAsSingleImage, but
        /// returns a PDF image element instead of writing a file.
        /// </summary>
        public static IElement ExportAsSinglePage(FrameworkElement element, Rectangle documentSize, Dispatcher dispatcher)
        {
            dispatcher.Invoke(() =>
            {
                element.Measure(new System.Windows.Size(documentSize.Width, documentSize.Height));
                element.Arrange(new Rect(new System.Windows.Size(documentSize.Width, documentSize.Height)));
                element.ApplyTemplate();
                element.UpdateLayout();
            });

            dispatcher.Invoke(DispatcherPriority.SystemIdle, new DispatcherOperationCallback(delegate { return null; }), null);
            var image = GetImage(element, new System.Windows.Size(documentSize.Width * UpscaleRatio, documentSize.Height * UpscaleRatio), dispatcher);
            using (var stream = new MemoryStream())
            {
                SaveAsJpeg(image, stream, dispatcher);
                stream.Seek(0, SeekOrigin.Begin);

                // iTextSharp reads the JPEG bytes from the rewound memory stream.
                var documentImage = PdfImage.GetInstance(stream);
                // Scaling to fit brings the three-times bitmap back to the page size while keeping
                // its aspect ratio.
                documentImage.ScaleToFit(documentSize.Width, documentSize.Height);
                // PDF coordinates start at the bottom-left corner, so the image is anchored there.
                documentImage.SetAbsolutePosition(0, 0);

                return documentImage;
            }
        }

        /// <summary>
        /// Converts a rendered bitmap to a BitmapImage by encoding it as PNG into memory and
        /// decoding it back.
        /// </summary>
        private static BitmapImage GetImage(RenderTargetBitmap renderTargetBitmap, Dispatcher dispatcher)
        {
            var image = new BitmapImage();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Seek(0, SeekOrigin.Begin);
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image stays usable after
                // the memory stream is disposed.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                return image;
            }
        }

        /// <summary>
        /// Encoding runs on the dispatcher thread that owns the bitmap.
        /// </summary>
        public static void SaveAsPng(RenderTargetBitmap src, Stream outputStream, Dispatcher dispatcher)
        {
            dispatcher.Invoke(() =>
            {
                var pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(src));
                pngEncoder.Save(outputStream);
            });
        }

        /// <summary>
        /// Quality level ranges from 1 to 100 in the WPF encoder. The default of 70 trades file
        /// size against detail.
        /// </summary>
        public static void SaveAsJpeg(RenderTargetBitmap src, Stream outputStream, Dispatcher dispatcher, int qualityLevel = 70)
        {
            dispatcher.Invoke(() =>
            {
                var jpegEncoder = new JpegBitmapEncoder { QualityLevel = qualityLevel };
                jpegEncoder.Frames.Add(BitmapFrame.Create(src));
                jpegEncoder.Save(outputStream);
            });
        }

        /// <summary>
        /// Rasterizes the view at the requested pixel size on the dispatcher thread and returns the
        /// bitmap filled in by that call.
        /// </summary>
        public static RenderTargetBitmap GetImage(FrameworkElement view, System.Windows.Size size, Dispatcher dispatcher)
        {
            // Only Size.Empty, whose dimensions are negative infinity, returns null. A zero size
            // still goes on to the bitmap constructor.
            if (size.IsEmpty)
            {
                return null;
            }

            RenderTargetBitmap result = null;

            dispatcher.Invoke(() =>
            {
                // Fractional sizes are truncated by the int casts. At 96 DPI one pixel equals one
                // device-independent unit.
                result = new RenderTargetBitmap((int)size.Width, (int)size.Height,
                                                                 96,  // WPF, this is a fixed value
                                                                 96,  // WPF, this is a fixed value
                                                                 PixelFormats.Pbgra32);

                var drawingVisual = new DrawingVisual();
                using (var drawingContext = drawingVisual.RenderOpen())
                {
                    // A VisualBrush stretches the live view into the target rectangle, so the
                    // element fills the upscaled size without a second layout pass.
                    var visualBrush = new VisualBrush(view);
                    drawingContext.DrawRectangle(visualBrush, null, new Rect(new System.Windows.Point(0, 0), size));
                    drawingContext.Close();
                }

                // Rendering the drawing visual copies the brush output into the pixel buffer.
                result.Render(drawingVisual);
            });
            return result;
        }

        /// <summary>
        /// Places one element on an A4 FixedPage, binds the data context, and writes the result as
        /// an XPS package in memory. It then saves those bytes to the given path and opens the file
        /// through the shell.
        /// </summary>
        public static void ExportAsSinglePageVector_old(string pdfpath, UIElement element, object dataContext, PageOrientation pageOrientation = PageOrientation.Portrait)
        {
            // A4 size
            using (var pageStream = new MemoryStream())
            using (Package package = Package.Open(pageStream, FileMode.Create, FileAccess.ReadWrite))
            using (var document = new XpsDocument(package))
            {
                XpsDocumentWriter xpsdw = XpsDocument.CreateXpsDocumentWriter(document);

                // 794 by 1123 is A4 at 96 units per inch (210 mm by 297 mm), swapped for
                // landscape.
                System.Windows.Size size = pageOrientation == PageOrientation.Landscape ? new System.Windows.Size(1123d, 794d) : new System.Windows.Size(794d, 1123d);

                FixedDocument document1 = new FixedDocument();
                document1.DocumentPaginator.PageSize = size;

                PageContent page1 = new PageContent();

                FixedPage fp1 = new FixedPage();
                fp1.Width = size.Width;
                fp1.Height = size.Height;

                fp1.Children.Add(element);

                ((IAddChild)page1).AddChild(fp1);

                document1.Pages.Add(page1);

                // Binding happens after the page is part of the document, so the element inherits
                // the new DataContext.
                InjectData(document1, dataContext);

                // The print ticket gives the writer the A4 media size and the orientation for the
                // written document.
                var printTicket = new PrintTicket
                {
                    PageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4),
                    PageMediaType = PageMediaType.None,
                    PageOrientation = pageOrientation
                };

                xpsdw.Write(document1, printTicket);

                // The XPS document and package are closed before the stream is rewound, so their
                // contents are flushed into the memory stream before copying.
                document.Close();
                package.Close();

                pageStream.Seek(0, SeekOrigin.Begin);
                using (FileStream f = new FileStream(pdfpath, FileMode.Create, FileAccess.Write))
                {
                    pageStream.CopyTo(f);
                }

                // Shell execute opens the written file with whatever application is associated
                // with its extension.
                Process.Start(new ProcessStartInfo(pdfpath) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Sets the document's data context and waits for bindings to settle on the calling
        /// thread's dispatcher.
        /// </summary>
        static void InjectData(FixedDocument document, object dataSource)
        {
            // The wrapper object means bindings inside the page reach the supplied object through
            // the path Data.
            document.DataContext = new { Data = dataSource };

            // Pump the Dispatcher to ensure bindings are completed before extracting contents
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.SystemIdle, new DispatcherOperationCallback(delegate { return null; }), null);
        }
    }
}
