/*
 * Pairs the output file name with the ordered page elements that the PDF and image renderers
 * consume.
 */
using System.Collections.Generic;
using System.Windows;

namespace ObreFen.WPF
{
    public class PdfSheets
    {
        public PdfSheets(string fileName, List<FrameworkElement> sheets)
        {
            FileName = fileName;
            Sheets = sheets;
        }

        public string FileName { get; set; }
        public List<FrameworkElement> Sheets { get; set; }
    }
}
