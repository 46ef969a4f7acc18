using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using Ionic.Zip;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace WashAndGo.Api
{
    /// <summary>
    /// The report of one cleaning, saved as a zipped PDF beside the backup archive.
    /// </summary>
    public class CleanProtocol
    {
        private const double FontSize = 10;
        private const double Margin = 50;

        private readonly Cleaner _cleaner;
        private readonly Search _search;

        internal CleanProtocol(Cleaner cleaner, Search search)
        {
            _cleaner = cleaner;
            _search = search;
        }

        /// <summary>
        /// The size of the files and directories the cleaning removed, in MB.
        /// </summary>
        public long FileGarbageMegaBytes
        {
            // Integer division truncates: 1.5 MB gives 1, anything under 1 MB gives 0. Only
            // DiskDataState sizes count.
            get { return _cleaner.CleanedStates.OfType<DiskDataState>().Sum(e => e.Size) / (1024 * 1024); }
        }

        /// <summary>
        /// Writes the report into "&lt;backup file&gt;.pdf.zip".
        /// </summary>
        public void Save()
        {
            // For C:\b\x.bak the entry is x.bak.pdf, saved in C:\b\x.bak.pdf.zip.
            string pdfName = Path.GetFileName(_cleaner.Backup.BackupFile.LocalPath) + ".pdf";
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry(pdfName, CreatePdf());
                zip.Save(_cleaner.Backup.BackupFile.LocalPath + ".pdf.zip");
            }
        }

        /// <summary>
        /// Extracts the report to the temp folder and opens it with the system's program for PDFs.
        /// </summary>
        public static void OpenPDF(string zipPath)
        {
            string pdfPath;
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                // First throws InvalidOperationException when the archive has no .pdf entry.
                ZipEntry entry = zip.First(e => e.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase));
                // Silently replaces any temp file of the same name.
                entry.Extract(Path.GetTempPath(), ExtractExistingFileAction.OverwriteSilently);
                pdfPath = Path.Combine(Path.GetTempPath(), entry.FileName);
            }
            Process.Start(pdfPath);
        }

        private byte[] CreatePdf()
        {
            List<string> lines = new List<string>();
            lines.Add("Cleaning protocol");
            lines.Add("");
            // Local time, in the current culture's format.
            lines.Add("Date: " + DateTime.Now);
            lines.Add("Traces cleaned: " + _cleaner.TracesToBeDeletedCount);
            lines.Add("Megabytes freed: " + FileGarbageMegaBytes);
            // Groups keep the order in which their first state appears. States with no category go
            // under "Other".
            foreach (IGrouping<string, AbstractState> category in _cleaner.CleanedStates.GroupBy(e => CategoryPath(Search.CategoryOf(e))))
            {
                lines.Add("");
                lines.Add("Cleaned: " + category.Key);
                lines.AddRange(category.Select(e => "    " + Search.NameOf(e)));
            }
            AddList(lines, "Files not deleted:", _cleaner.NotDeletedFiles);
            AddList(lines, "Apps left out:", _cleaner.GetTempIgnoredNotes().Select(e => e.Name));

            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder page = null;
            double y = 0;
            foreach (string line in lines)
            {
                // A new page starts when there is none yet or the line would fall below the bottom
                // margin. On A4 (842 pt high) lines start at 792 and step 15, so 50 lines fit per
                // page.
                if (page == null || y < Margin)
                {
                    page = builder.AddPage(PageSize.A4);
                    y = page.PageSize.Height - Margin;
                }
                // Lines aren't wrapped, so a long line runs past the right edge.
                page.AddText(Printable(line), FontSize, new PdfPoint(Margin, y), font);
                y -= FontSize * 1.5;
            }
            return builder.Build();
        }

        private static void AddList(List<string> lines, string title, IEnumerable<string> items)
        {
            List<string> list = items.ToList();
            if (list.Count > 0)
            {
                lines.Add("");
                lines.Add(title);
                lines.AddRange(list.Select(e => "    " + e));
            }
        }

        private static string CategoryPath(CCategoryPattern category)
        {
            if (category == null)
            {
                return "Other";
            }
            return category.ParentCategory == null ? category.Name : CategoryPath(category.ParentCategory) + " > " + category.Name;
        }

        /// <summary>
        /// The standard font writes Latin-1 only; other characters become '?'.
        /// </summary>
        private static string Printable(string text)
        {
            // Control characters and 0x7F–0x9F also become '?', e.g. a tab. é (0xE9) stays.
            return new string(text.Select(e => e >= ' ' && e <= '\u00FF' && (e < 0x7F || e > 0x9F) ? e : '?').ToArray());
        }
    }
}
